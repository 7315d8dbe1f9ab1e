using System.Collections.Generic;
using OBTAVEL.SceneManagement;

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

	/// <summary>
	/// The screen never sleeps while the Game scene runs.
	/// </summary>
	[InitializeSceneOffer]
	public class SleeplessSceneOffer : SleeplessSceneBaseOffer
	{
		static readonly HashSet<string> scenes = new HashSet<string> { Scenes.Game.ToString() };

		public override HashSet<string> ScenesList()
		{
			return scenes;
		}
	}
}
