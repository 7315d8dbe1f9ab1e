/*
 * Mediation extras for Vungle rewarded video ads, overriding only the Android extras builder class
 * name with a constant fully qualified class name.
 */
namespace GoogleMobileAds.Api.Mediation.Vungle
{
    public class VungleRewardedVideoMediationExtras : VungleMediationExtras
    {
        public VungleRewardedVideoMediationExtras()
        {

        }

        public override string AndroidMediationExtraBuilderClassName
        {
            get { return "com.google.unity.mediation.vungle.VungleUnityRewardedVideoExtrasBuilder"; }
        }
    }
}
