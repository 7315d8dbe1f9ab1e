/*
 * Gender values for the ads API, with Unknown as the default.
 */
namespace GoogleMobileAds.Api
{
    public enum Gender
    {
        Unknown,
        Male,
        Female
    }
}
