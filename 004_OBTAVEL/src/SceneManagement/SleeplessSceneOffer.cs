using System.Collections.Generic;
using OBTAVEL.SceneManagement;

namespace OBTAVEL.Linker
{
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
