/*
 * Renders the attached camera into a 256-pixel square image when Space is pressed, turns exactly
 * black pixels transparent, and writes the result as a PNG file under the application data folder.
 */
using UnityEngine;
using System.IO;

public class RenderTextureSave: MonoBehaviour {


    void Start () {
		
	}
	
	void Update () {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            MakeSquarePngFromOurVirtualThingy();
        }
	}

    public void MakeSquarePngFromOurVirtualThingy()
    {
        int desiredSquareSize = 256;

        // Ensure a square aspect ratio so the square render is not cropped.
        this.GetComponent<Camera>().aspect = 1;

        var renderText = new RenderTexture(desiredSquareSize, desiredSquareSize, 24);
        this.GetComponent<Camera>().targetTexture = renderText;
        this.GetComponent<Camera>().Render();

        // ReadPixels copies from whatever render texture is active, so this must be set before the
        // read.
        RenderTexture.active = renderText;
        Texture2D readTexture = new Texture2D(desiredSquareSize, desiredSquareSize, TextureFormat.ARGB32, false);
        readTexture.ReadPixels(new Rect(0, 0, desiredSquareSize, desiredSquareSize), 0, 0);

        // Restores the camera to screen output before the temporary texture is destroyed.
        RenderTexture.active = null;
        this.GetComponent<Camera>().targetTexture = null;
        Destroy(renderText);

        Color[] pix = readTexture.GetPixels(0, 0, readTexture.width, readTexture.height);
        for (int i = 0; i < pix.Length; i++)
        {
            // Only pixels with all three channels exactly zero are replaced; near-black shades
            // stay opaque.
            if (pix[i].r == 0f && pix[i].g == 0f && pix[i].b == 0f)
            {
                pix[i] = new Color(1, 1, 1, 0f);
            }
        }

        readTexture.SetPixels(0, 0, readTexture.width, readTexture.height, pix);
        readTexture.Apply();

  
        var bytes = readTexture.EncodeToPNG();
        File.WriteAllBytes(OurTempSquareImageLocation(), bytes);
        Destroy(readTexture);

    }

    string OurTempSquareImageLocation()
    {
        return Application.dataPath + "/p.png";
    }

}
