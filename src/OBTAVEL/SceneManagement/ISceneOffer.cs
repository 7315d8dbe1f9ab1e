using System.Collections.Generic;

namespace OBTAVEL.SceneManagement
{
	/// <summary>
	/// Something asked, while the screen is obscured, whether it wants to act on a scene switch.
	/// </summary>
	public interface ISceneOffer
	{
		int priority { get; }
		bool IsEmpty();
		bool IsValid();
		OfferReply TryShow(string current_scene, string target_scene);
		ICollection<string> ScenesList();
		string OfferScene();
	}
}
