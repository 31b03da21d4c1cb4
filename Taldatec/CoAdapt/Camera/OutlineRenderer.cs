/*
 * Each LateUpdate copies _inTex into _outTex through a material chosen by SetColor, indexing the
 * material array by the enum's value. In Awake, if the screen's aspect ratio differs from
 * _inTex's, both textures are released and resized to the screen.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.Camera
{
    public class OutlineRenderer : MonoBehaviour
    {
        public enum OutlineColor
        {
            red,
            
            yellow,
            
            green,
            
            cyan
        }
    
        [SerializeField] private Material[] _flatSubtractColor;
        [SerializeField] private RenderTexture _inTex;
        [SerializeField] private RenderTexture _outTex;

        private int _currentcolor;

        void Awake()
        {
            // An exact float comparison: 1920×1080 against 1280×720 gives the same ratio, so the
            // textures are kept at 1280×720.
            if((float)Screen.width/(float)Screen.height==(float)_inTex.width/(float)_inTex.height) return;

            _inTex.Release();
            _inTex.width = Screen.width; _inTex.height = Screen.height;
        
            _outTex.Release();
            _outTex.width = Screen.width; _outTex.height = Screen.height;
        }

        private void LateUpdate()
        {
            BlitTexture(_inTex, _outTex);
        }

        public void SetColor(OutlineColor color)
        {
            // The enum order gives the index: red selects material 0, cyan material 3.
            _currentcolor = (int)color;
        }

        private void BlitTexture(RenderTexture source, RenderTexture destination)
        {
            UnityEngine.Graphics.Blit(source, destination, _flatSubtractColor[_currentcolor]);
        }
    }
}
