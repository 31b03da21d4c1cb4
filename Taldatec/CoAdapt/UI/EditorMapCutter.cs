/*
 * Copies a pixel rectangle out of a render texture into a new texture and shows it in a RawImage
 * scaled to fit a 950-unit box with its aspect ratio kept. It then writes the texture as a PNG
 * under the application's persistent data folder, after restoring the previously active render
 * texture.
 */
using Taldatec.CoAdapt.Saver;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    public class EditorMapCutter : MonoBehaviour
    {
        private const string SAVE_PATH = "/tmp";
        private const string SAVE_NAME = ("/map_preview" + ".png");
        private const float PREVIEW_MAX_SIZE = 950;

        [SerializeField] private RenderTexture _source;
        [SerializeField] private RawImage _destination;
       

        public void CutMap(int x, int y, int width, int height)
        {
            var currentRT = RenderTexture.active;
            var cutMap = new Texture2D(width, height, TextureFormat.RGB24, false);

            // ReadPixels reads from the active render texture, so the source is made active for
            // the duration of the read.
            RenderTexture.active = _source;

            cutMap.ReadPixels(new Rect(x, y, width, height), 0, 0);
            // Apply uploads the read pixels so that the RawImage can display them.
            cutMap.Apply();

            // The longer side gets 950. Example: 400 by 200 gives 950 by 475, and 200 by 400 gives
            // 475 by 950.
            if (width > height)
            {
                _destination.rectTransform.sizeDelta = new Vector2(PREVIEW_MAX_SIZE, PREVIEW_MAX_SIZE * ((float)height / (float)width));
            }
            else
            {
                _destination.rectTransform.sizeDelta = new Vector2(PREVIEW_MAX_SIZE * ((float)width / (float)height), PREVIEW_MAX_SIZE);
            }
            _destination.texture = cutMap;

            RenderTexture.active = currentRT;

            SaveCutMap(cutMap);
        }

        private void SaveCutMap(Texture2D tex)
        {
            var bytes = tex.EncodeToPNG();

            if (!System.IO.Directory.Exists(Application.persistentDataPath + SAVE_PATH))
            {
                System.IO.Directory.CreateDirectory(Application.persistentDataPath + SAVE_PATH);
            }

            // File.Create overwrites any existing preview, so only the latest cut is kept on disk.
            using (FileStream fs = File.Create(Application.persistentDataPath + SAVE_PATH + SAVE_NAME))
            {
                fs.Write(bytes);
            }
        }
    }
}
