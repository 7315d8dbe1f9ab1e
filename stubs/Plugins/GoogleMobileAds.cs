// Stand-in for the mobile ads plug-in's types that the game's ad client interfaces name; no ads
// are loaded here.
using System;

namespace GoogleMobileAds.Api
{
	public class AdRequest { }

	public class AdFailedToLoadEventArgs : EventArgs { }

	public class CustomNativeEventArgs : EventArgs { }
}

namespace GoogleMobileAds.Api.Mediation.Vungle
{
	// Extras for the Vungle mediation adapter; each kind names its Android builder class.
	public abstract class VungleMediationExtras
	{
		public abstract string AndroidMediationExtraBuilderClassName { get; }
	}
}
