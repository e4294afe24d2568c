/*
 * Saves one frame as a PNG: ScreenShot sets a flag, and this camera's next OnPostRender reads the
 * whole screen into a texture, writes it out, then clears the flag.
 */
using UnityEngine;
using System.IO;

public class ScreenShare : MonoBehaviour
{
    bool grab;

    public void ScreenShot()
    {
        grab = true;
    }

    void OnPostRender()
    {
        if (grab)
        {
            Texture2D image = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);
            image.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            image.Apply();

            byte[] byteArray = image.EncodeToPNG();
            Destroy(image);
            string saveName = "Screenshot.png";
            // The relative path resolves against the working directory, and each capture
            // overwrites the last.
            System.IO.File.WriteAllBytes(saveName, byteArray);

            grab = false;
        }
    }
}
