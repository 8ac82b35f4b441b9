/*
 * Access to one loaded custom template ad: its template id, its asset names, text and image bytes
 * by key, and click and impression recording.
 */
using GoogleMobileAds.Api;
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Common
{
    public interface ICustomNativeTemplateClient
    {
        String GetTemplateId();

        byte[] GetImageByteArray(String key);

        List<String> GetAvailableAssetNames();

        String GetText(String key);

        void PerformClick(String assetName);

        void RecordImpression();
    }
}
