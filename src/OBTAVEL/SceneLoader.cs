using OBTAVEL.SceneManagement;

namespace OBTAVEL
{
	/// <summary>
	/// Scene switching by the project's scene list.
	/// </summary>
	public class SceneLoader : SceneLoaderBase
	{
		public static TransitionHandler SwitchToScene(Scenes scene, TransitionMethod method = TransitionMethod.Default)
		{
			return SceneLoaderBase.SwitchToScene(scene.ToString(), method);
		}
	}
}
