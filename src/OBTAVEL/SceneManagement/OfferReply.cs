namespace OBTAVEL.SceneManagement
{
	/// <summary>
	/// An offer's answer during a transition: ShowWithAds takes over until an ad closes.
	/// </summary>
	public enum OfferReply
	{
		UnSpecified,
		Skipped,
		ShownNoAds,
		ShowWithAds
	}
}
