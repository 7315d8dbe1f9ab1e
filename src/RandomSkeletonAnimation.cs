/*
 * Randomizes the skin, the looping animation on track 0 and the start time of a sibling Spine
 * SkeletonAnimation. When autoStart is set, Start runs this once and can then remove the
 * component, leaving the chosen look in place. Run and RunAndGetName can also be called directly,
 * and RunAndGetName also returns the skin name.
 */
using UnityEngine;
using Spine.Unity;

[RequireComponent(typeof(SkeletonAnimation))]
public class RandomSkeletonAnimation : MonoBehaviour
{
	[Header("Skins")]
    [SerializeField]
    private bool m_RandomizeSkins = true;

    [SerializeField]
	[SpineSkin()]
	private string[] m_IgnoredSkins = new string[] { };

    [Header("Animations")]
    [SerializeField] private bool m_RandomizeAnimations = true; 
	[SerializeField] [SpineAnimation()] private string[] m_RandomAnimations = new string[] { };
	[SerializeField] private bool m_RandomizeStartFrame = false;

    [SerializeField] private bool _turnOffAnimatorOnAwake = false;

    public bool autoStart = true;
    public bool autoDestroy = true;

    private SkeletonAnimation _skeletonAnimation;

    private void Awake()
    {
        _skeletonAnimation = GetComponent<SkeletonAnimation>();
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the enabled assignment below still runs
    /// after it.
    /// </summary>
    void Start()
	{
        if (autoStart)
        {
            Run();
            if (autoDestroy) Destroy(this);
        }
        _skeletonAnimation.enabled = _turnOffAnimatorOnAwake ? false : true;
    }

	public SkeletonAnimation GetSkeletonAnimation() { return _skeletonAnimation; }

    public void Run()
    {
        SkeletonAnimation skeletonAnimation = _skeletonAnimation;

        skeletonAnimation.Initialize(false);

        if (m_RandomizeSkins == true)
        {
            Spine.Skin selectedSkin = null;

			var skins = skeletonAnimation.skeleton.data.skins.Items;

            // Keeps drawing until the skin's name is not listed in m_IgnoredSkins, so at least one
            // skin must stay unlisted. Indices only run up to Count.
            do
            {
                selectedSkin = skins[Random.Range(0, skeletonAnimation.skeleton.data.skins.Count)];
            } while (System.Array.FindIndex(m_IgnoredSkins, (x) => x == selectedSkin.name) != -1);

			skeletonAnimation.skeleton.SetSkin(selectedSkin);
        }

        if (m_RandomizeAnimations == true)
        {
            if (m_RandomizeAnimations)
            {
                // Requires a non-empty m_RandomAnimations; the chosen animation loops on track 0.
                skeletonAnimation.state.SetAnimation(0, m_RandomAnimations[Random.Range(0, m_RandomAnimations.Length)], true);
            }
        }

        if (m_RandomizeStartFrame == true)
        {
            Spine.TrackEntry trackEntry = skeletonAnimation.state.GetCurrent(0);

            // Moves playback to a random point within the current track 0 animation, which must
            // already exist.
            trackEntry.TrackTime = Mathf.Clamp(Random.Range(0, trackEntry.Animation.Duration), 0, trackEntry.Animation.Duration);            
        }
    }

    /// <summary>
    /// Takes the same steps as Run, but fetches the component itself and skips Initialize. Returns
    /// the chosen skin name, or an empty string when skins are not randomized.
    /// </summary>
    public string RunAndGetName()
    {
        SkeletonAnimation skeletonAnimation = gameObject.GetComponent<SkeletonAnimation>();
        string result = string.Empty;

        if (m_RandomizeSkins == true)
        {
            Spine.Skin selectedSkin = null;

            var skins = skeletonAnimation.skeleton.data.skins.Items;

            do
            {
                selectedSkin = skins[Random.Range(0, skeletonAnimation.skeleton.data.skins.Count)];
            } while (System.Array.FindIndex(m_IgnoredSkins, (x) => x == selectedSkin.name) != -1);

            skeletonAnimation.skeleton.SetSkin(selectedSkin);

            result = selectedSkin.name;
        }

        if (m_RandomizeAnimations == true)
        {
            skeletonAnimation.state.SetAnimation(0, m_RandomAnimations[Random.Range(0, m_RandomAnimations.Length)], true);
        }

        if (m_RandomizeStartFrame == true)
        {
            Spine.TrackEntry trackEntry = skeletonAnimation.state.GetCurrent(0);

            trackEntry.TrackTime = Mathf.Clamp(Random.Range(0, trackEntry.Animation.Duration), 0, trackEntry.Animation.Duration);
        }
        return result;
    }
}
