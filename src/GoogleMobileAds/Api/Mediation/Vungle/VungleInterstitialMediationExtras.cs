/*
 * Mediation extras for Vungle interstitial ads, overriding only the Android extras builder class
 * name with a constant fully qualified class name.
 */
namespace GoogleMobileAds.Api.Mediation.Vungle
{
    public class VungleInterstitialMediationExtras : VungleMediationExtras
    {
        public VungleInterstitialMediationExtras()
        {

        }

        public override string AndroidMediationExtraBuilderClassName
        {
            get { return "com.google.unity.mediation.vungle.VungleUnityInterstitialExtrasBuilder"; }
        }
    }
}
