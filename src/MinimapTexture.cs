/*
 * Builds a 128x128 texture with a sprite over its 100x100 corner, and repaints that corner from a
 * bitmap that stores one bit per pixel.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MinimapTexture : UnityEngine.MonoBehaviour {

	public Texture2D m_Texture;
	public Sprite m_Sprite;

    void Start ()
	{
        m_Texture = new Texture2D(128, 128, TextureFormat.ARGB32, false);
        m_Sprite = Sprite.Create(m_Texture, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));

        // A 1300-byte zero bitmap clears the visible area to fully transparent.
        byte[] temp = new byte[1300];
        for (int ii = 0; ii < 1300; ++ii)
        {
            temp[ii] = 0;
        }

        UpdateTexture(temp);
	}

    public void UpdateTexture(byte[] bitmap)
	{
		Color[] pix = m_Texture.GetPixels(0);
		Color    black = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        Color red = new Color(1f, 1f, 1.0f, 0.75f);
        for (int ii = 0; ii < 10000; ii ++)
		{
            int x = ii % 100;
            int y = ii / 100;
			// Each row is 13 bytes (104 bits, enough for 100 pixels), and bit x&7 of byte x/8
			// holds pixel x. For example, x=10, y=2 reads bit 2 of byte 27 and writes texture
			// index 266, so bitmap needs at least 1300 bytes.
			int k = y * 13 + x / 8;
			int l = x + y * 128;

            pix[l] = (bitmap[k] & (1 << (x & 7))) != 0 ? red : black;
        }
        m_Texture.SetPixels(pix, 0);
		m_Texture.Apply(false);
	}
}
