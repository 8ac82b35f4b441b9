/*
 * Downloads an image by URL, wraps it as a sprite and shows it on every Image in m_Frame, caching
 * sprites per URL in a static dictionary shared by all instances. Start loads m_Url when it is
 * non-empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class WWWImage : MonoBehaviour
{	
    public Image[] m_Frame;
    public string m_Url;

    void Start()
    {         
	    if(m_Url != string.Empty)
	    {   LoadImage(m_Url);
	    }			
    }        

    public void LoadImage(string url){ StartCoroutine(Download(url)); }

    IEnumerator Download(string url)
    { 
        if(s_Sprite.ContainsKey(url))  for (int i=0; i<m_Frame.Length; i++) m_Frame[i].overrideSprite = s_Sprite[url];        		
        else
        {
            WWW www = new WWW(url);
            yield return www;                              
            // On error or missing texture, the frames keep their current sprite and nothing is
            // cached.
            if (www.error == null && www.texture)
            {           
                Sprite sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), Vector2.zero);

                for (int i = 0; i < m_Frame.Length; i++) m_Frame[i].overrideSprite = sprite;
                // Another instance may have cached this URL during the yield, so Add is guarded.
                if(!s_Sprite.ContainsKey(url)) s_Sprite.Add(url, sprite);
            }    
        }            
    }

    static Dictionary<string, Sprite> s_Sprite = new Dictionary<string, Sprite>(); 

}                                  
