/*
 * Obsolete static shortcuts that forward audio group queries to AudioController.
 */
namespace OBTAVEL.Audio
{
    public static class Common
    {
        [System.Obsolete("Use AudioController.GetGroup().IsMusicLike() instead")]
        public static bool IsMusicLikeGroup(StreamGroup group)
        {
            return AudioController.GetGroup(group).IsMusicLike();
        }

        [System.Obsolete("Better use AudioController.GetGroup(group).isMuted() instead")]
        public static bool IsGroupSettingsMuted(StreamGroup group)
        {
            // The mute state comes from a shared setting: music-like groups report the MUSIC
            // group's mute flag and all others report FX's, not the group's own flag.
            if (IsMusicLikeGroup(group))
                return AudioController.GetGroup(StreamGroup.MUSIC).IsMuted();
            return AudioController.GetGroup(StreamGroup.FX).IsMuted();
        }

        [System.Obsolete("Use AudioController.GetGroup().Volume instead")]
        public static float GetGroupVolume(StreamGroup group)
        {
            return AudioController.GetGroup(group).Volume;
        }

        [System.Obsolete("Use AudioController.GetGroup().Solo instead")]
        public static bool IsSoloGroup(StreamGroup group)
        {
            return AudioController.GetGroup(group).Solo;
        }
    }
}
