namespace OBTAVEL.Linker
{
	// The project's concrete kinds of the framework's abstract settings and components.

	public class AssetBundlesSettingsData : OBTAVEL.AssetBundles.BundlesSettingsData
	{
	}

	public class LangButton : OBTAVEL.Localization.LangButton
	{
	}

	public class LangToggle : OBTAVEL.Localization.LangToggle
	{
	}

	public class SlidingPanel : OBTAVEL.Localization.SlidingPanel
	{
	}

	public class LanguageBundleProgress : OBTAVEL.AssetBundles.LanguageBundleProgress
	{
	}

	// SleeplessSceneOffer is in SceneManagement/SleeplessSceneOffer.cs.
}
