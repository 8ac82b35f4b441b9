/*
 * Declares an internal progress-report delegate and the IClientImpl interface. Through
 * IClientImpl, a platform implementation fetches player stats, sets popup gravity, builds a
 * platform configuration and creates token clients.
 */
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    internal delegate void ReportProgress(string id, double progress,
        Action<bool> callback);

    internal interface IClientImpl
    {
        void GetPlayerStats(IntPtr apiClientPtr, Action<CommonStatusCodes,
            PlayerStats> callback);

        void SetGravityForPopups(IntPtr apiClient, Gravity gravity);

        Native.PInvoke.PlatformConfiguration CreatePlatformConfiguration(
            PlayGamesClientConfiguration clientConfig);

        TokenClient CreateTokenClient(bool reset);
    }
}
