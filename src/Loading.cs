/*
 * Downloads an asset bundle, or reuses the cached copy of version 1, then loads the first scene in
 * it in the background. The scene activates one second after loading reaches 0.9, the point where
 * Unity pauses while allowSceneActivation is false.
 */
using UnityEngine;
using System.Collections;

public class Loading : MonoBehaviour {

	string m_Path = "http://203.0.113.7/game/Asset/WebGL/scene.unity3d";

	void Start () 
	{
		StartCoroutine( LoadAssetBundle(m_Path));
	}

	IEnumerator LoadAssetBundle(string path) {
		while (!Caching.ready) {
			yield return null;
		}

		int version = 1;
		using(WWW www = WWW.LoadFromCacheOrDownload(path, version)) {
			yield return www;

			// If the download reports an error, the coroutine ends without loading anything.
			if (www.error == null)
			{
				AssetBundle bundle = www.assetBundle;
				string[] scenepath = bundle.GetAllScenePaths();

				string scenename = scenepath[0];
				// Removes the six-character extension and the folder path; for example,
				// Assets/Scenes/Main.unity becomes Main.
				scenename = scenename.Substring(0, scenename.Length-6);
				scenename = scenename.Substring(scenename.LastIndexOf("/")+1);


				AsyncOperation async = Application.LoadLevelAsync(scenename);
				async.allowSceneActivation = false;

				while(async.progress < 0.9f) {
					yield return new WaitForEndOfFrame();
				}

				yield return new WaitForSeconds(1.0f);
				async.allowSceneActivation = true;
			}
		}
	}
}
