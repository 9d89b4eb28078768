/*
 * Captures the game view and writes it, JPEG-encoded, next to the current level's community file,
 * with the HUD, editor, in-game menu and cursor cameras hidden while that frame is rendered.
 * TakeLevelScreenshot starts a coroutine, either at once or after a white camera fade. That
 * coroutine disables the four overlay cameras, waits for the end of the frame, reads the screen
 * pixels, downscales them when taller than maxTextureHeight, encodes and writes them, then
 * restores the cameras. The four bRestore fields carry the cameras' enabled states from hideStuff
 * to restoreStuff across that wait.
 */
using System.Collections;
using System.IO;
using Jpeg;
using UnityEngine;

/// <description>
/// Takes a screenshot of the screen and saves it as jpg near the community level file
/// </description>
public class ScreenshotManager : BaseMonoBehaviour
{
    private const float kFadeInDuration = 0.05f;
    private const float kFadeOutDuration = 0.35f;

    /// <summary>
    /// Enabled states of the HUD, editor, in-game menu and cursor cameras, in that order; hideStuff
    /// saves them and restoreStuff writes them back.
    /// </summary>
    bool bRestore1 = false;
    bool bRestore2 = false;
    bool bRestore3 = false;
    bool bRestore4 = false;

    // The Jpeg specs allow 65500 max but this fails on some iOS (model?) imp has only 2048x2048
    // It is slower and uses more memory but that's it.
    public int maxTextureHeight = 480;

    [Range(0.01f, 1f)]
    public float jpegQuality = 0.75f;

    protected void Awake()
    {
        Manager.screenshot = this;
    }

    /// <summary>
    /// Returns without capturing when no level is loaded, because the output path comes from the
    /// level's community file. With _bOnlyIfNotExisting set, a screenshot already written is kept.
    /// </summary>
    public void TakeLevelScreenshot(bool _bInstant = true, bool _bOnlyIfNotExisting = false)
    {
        if (BtmMain.Instance.Level == null) return;

        // do nothing if file exists
        if (_bOnlyIfNotExisting)
        {
            string path = getScreenshotPath();
            if (File.Exists(path)) 
                return;
        }

        if (_bInstant)
        {
            StartCoroutine(takeScreenshotEndOfFrame());
        }
        else
        {
            StartCoroutine(flashScreenAndTakeScreenshot());
        }
    }

    /// <summary>
    /// Keeps the directory and base name of the community file and replaces only the extension.
    /// </summary>
    private static string getScreenshotPath()
    {
        FileInfo exportFile = BtmMain.Instance.Level.communityFile;
        return Path.ChangeExtension(exportFile.FullName, "png");
    }

    /// <summary>
    /// Waits out the white fade-in before starting the capture coroutine, then starts the fade-out
    /// in that same frame.
    /// </summary>
    private IEnumerator flashScreenAndTakeScreenshot()
    {
        BtmMain.Instance.MainCamera.FadeIn(kFadeInDuration, null, Color.white);
        yield return new WaitForSeconds(kFadeInDuration);
        StartCoroutine(takeScreenshotEndOfFrame());

        BtmMain.Instance.MainCamera.FadeOut(kFadeOutDuration, null, Color.white);
    }

    void hideStuff()
    {
        bRestore1 = BtmMain.Instance.MainCamera.m_HudCamera.enabled;
        bRestore2 = BtmMain.Instance.MainCamera.m_EditorCamera.enabled;
        bRestore3 = BtmMain.Instance.MainCamera.m_EditorInGameMenuCamera.enabled;
        bRestore4 = BtmMain.Instance.MainCamera.m_CursorCamera.enabled;

        BtmMain.Instance.MainCamera.m_HudCamera.enabled = false;
        BtmMain.Instance.MainCamera.m_EditorCamera.enabled = false;
        BtmMain.Instance.MainCamera.m_EditorInGameMenuCamera.enabled = false;
        BtmMain.Instance.MainCamera.m_CursorCamera.enabled = false;
    }

    void restoreStuff()
    {
        BtmMain.Instance.MainCamera.m_HudCamera.enabled = bRestore1;
        BtmMain.Instance.MainCamera.m_EditorCamera.enabled = bRestore2;
        BtmMain.Instance.MainCamera.m_EditorInGameMenuCamera.enabled = bRestore3;
        BtmMain.Instance.MainCamera.m_CursorCamera.enabled = bRestore4;
    }

    /// <summary>
    /// Pixels are read only after WaitForEndOfFrame, when the frame has been rendered without the
    /// hidden cameras. Restoring them afterwards brings the overlays back for the next frame.
    /// </summary>
    private IEnumerator takeScreenshotEndOfFrame()
    {
        hideStuff();
        yield return new WaitForEndOfFrame();
        takeScreenshot();
        restoreStuff();
    }

    private void takeScreenshot()
    {
        int width = Screen.width;
        int height = Screen.height;

        Texture2D fullScreenTexture = new Texture2D(width, height, TextureFormat.RGB24, false);
        fullScreenTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        fullScreenTexture.Apply();

        Texture2D texture;
        // Only frames taller than maxTextureHeight are resampled. The width follows the captured
        // texture's ratio(), and the height becomes exactly maxTextureHeight.
        if (height > maxTextureHeight)
        {
            int targetWidth = (int) (maxTextureHeight*fullScreenTexture.ratio());
            texture = scaleTexture(fullScreenTexture, targetWidth, maxTextureHeight);
            Object.Destroy(fullScreenTexture);
        }
        else
        {
            texture = fullScreenTexture;
        }

        // Encode texture into JPEG
        JpegEncoder encoder = new JpegEncoder(texture, jpegQuality);
        encoder.encode();
        File.WriteAllBytes(getScreenshotPath(), encoder.GetBytes());

        Object.Destroy(texture);
    }

    /// <summary>
    /// Takes one bilinear sample of the source, at normalized coordinates, for each target pixel;
    /// the array from GetPixels only supplies a buffer of the right length. For a 640x480 target,
    /// px 1281 is column 1281 % 640 = 1 and row floor(1281 / 640) = 2, sampled at u = 1/640, v =
    /// 2/480.
    /// </summary>
    public static Texture2D scaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, source.mipmapCount > 0);

        Color[] rpixels = result.GetPixels(0);
        float incX = 1/(float) targetWidth;
        float incY = 1/(float) targetHeight;
        for (int index = rpixels.Length, px = 0; px < index; px++)
        {
            rpixels[px] = source.GetPixelBilinear(incX*(px%targetWidth), incY*Mathf.Floor(px*incX));
        }
        result.SetPixels(rpixels, 0);
        result.Apply();

        return result;
    }
}
