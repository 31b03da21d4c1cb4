/*
 * Captures a top-down image of the whole map into a PNG file. SaveScreenshot centres the camera
 * above the map, sizes it and gives it a render texture at twice the world size. It then starts a
 * coroutine that waits a frame, reads the texture back, writes the PNG and restores the previously
 * active render texture.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class LogScreenshotCamera : MonoBehaviour
{
    private const int UPSCALE_MULTIPLIER = 2;

    [SerializeField] private float _height = 500;

    [SerializeField] private Taldatec.CoAdapt.MapData _mapData;
    [SerializeField] private Camera _camera;

    public void SaveScreenshot(string path)
    {
        transform.position = new Vector3(_mapData.WorldSize.x / 2f, _height,
            _mapData.WorldSize.y / 2f);
        // Orthographic size is half the vertical extent, so subtracting 10 crops 10 units at the
        // top and bottom: a world depth of 200 gives size 90.
        _camera.orthographicSize = _mapData.WorldSize.y / 2f - 10;
        _camera.aspect = (_mapData.WorldSize.x / _mapData.WorldSize.y);
        if (_camera.targetTexture != null)
        {
            _camera.targetTexture.Release();
        }
        // A 300×200 world gives a 600×400 texture with a 32-bit depth buffer.
        _camera.targetTexture = new RenderTexture((int)_mapData.WorldSize.x * UPSCALE_MULTIPLIER,
            (int)_mapData.WorldSize.y * UPSCALE_MULTIPLIER, 32);
        StartCoroutine(EncodeAndSave(path));
    }

    private IEnumerator EncodeAndSave(string path)
    {
        // Waits one frame so the camera renders into the new texture before it is read.
        yield return null;

        var activeRenderTexture = RenderTexture.active;
        var targetTexture = _camera.targetTexture;

        var tex = new Texture2D(targetTexture.width, targetTexture.height);
        // ReadPixels reads from whichever render texture is active.
        RenderTexture.active = targetTexture;

        tex.ReadPixels(new Rect(0, 0, targetTexture.width, targetTexture.height), 0, 0);
        tex.Apply();

        File.WriteAllBytes(path, tex.EncodeToPNG());
        Destroy(tex);

        RenderTexture.active = activeRenderTexture;
    }
}
