/*
 * Shows a rewarded video ad from a coroutine. It polls each frame until the placement is ready or
 * the timeout passes, then shows the ad and waits for HandleShowResult to set m_RewardState. The
 * callback gets 1 for a finished view and -1 for a timeout, skip or failure.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections;

    
namespace Gamelib
{
    public class UnityAds : MonoBehaviour
    {
    	public delegate void OnRewardResult(int state);

	    int m_RewardState = 0;
	
		public IEnumerator RequestRewardedVideo(string placeId, float timeout, OnRewardResult callback = null)
	    {
			float t = Time.realtimeSinceStartup;
			while (Advertisement.IsReady(placeId) == false)
			{
				if (Time.realtimeSinceStartup - t >= timeout)
				{
					if (callback != null) callback(-1);
					yield break;
				}
				yield return null;
			}
			
			// Show Ads
			ShowOptions options = new ShowOptions
			{
				resultCallback = this.HandleShowResult
			};
			
			// Reset before showing, so the wait loop below ends only on this ad's result.
			m_RewardState = 0;
			Advertisement.Show(placeId, options);
			while (m_RewardState == 0)
			{
				yield return null;
			}
			if (callback != null) callback((m_RewardState == 1) ? 1 : -1);
	    }
	
	    private void HandleShowResult(ShowResult result)
	    {
			switch (result)
			{
			case ShowResult.Finished:
			    m_RewardState = 1;
			
			    // reward!!
			    break;
			case ShowResult.Skipped:
			    m_RewardState = 2;
			    break;
			case ShowResult.Failed:
			    m_RewardState = -1;
			    break;
			}
	    }
	}
}
