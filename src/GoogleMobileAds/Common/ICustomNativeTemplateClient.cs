namespace GoogleMobileAds.Common
{
    using System.Collections.Generic;

    // Defines the client used for interacting with CustomNativeTemplateClient.cs
    public interface ICustomNativeTemplateClient
    {
        // Returns the template id of the native custom template ad.
        string GetTemplateId();
        
        // Returns an image for a given key.
        byte[] GetImageByteArray(string key);

        // Returns all the image keys.
        List<string> GetAvailableAssetNames();

        // Returns the text for a given key.
        string GetText(string key);

        // Calls the performClick method on the native custom template ad.
        void PerformClick(string assetName);
        
        // Records the impression on the native custom template ad.
        void RecordImpression();
    }
}
