namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Determines what kind of native ad should be loaded.
    /// </summary>
    public enum NativeAdType
    {
        /// <summary>
        /// A native ad for a custom template.
        /// </summary>
        CustomTemplate
    }
}
