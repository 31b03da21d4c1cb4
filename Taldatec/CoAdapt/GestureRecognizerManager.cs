using DigitalRubyShared;
using UnityEngine;

namespace Taldatec.CoAdapt
{
    /// <summary>
    /// One set of touch gestures for the whole scene, shared by the camera and the editor tools.
    /// </summary>
    public class GestureRecognizerManager : MonoBehaviour
    {
        /// <summary>
        /// The recognizers are made once with the component and never replaced, so handlers added
        /// through these properties stay attached for the component's lifetime.
        /// </summary>
        private readonly TapGestureRecognizer _tapRecognizer = new TapGestureRecognizer();
        private readonly PanGestureRecognizer _panRecognizer = new PanGestureRecognizer();
        private readonly ScaleGestureRecognizer _scaleRecognizer = new ScaleGestureRecognizer();
        private readonly RotateGestureRecognizer _rotateRecognizer = new RotateGestureRecognizer();

        public TapGestureRecognizer TapRecognizer => _tapRecognizer;
        public PanGestureRecognizer PanRecognizer => _panRecognizer;
        public ScaleGestureRecognizer ScaleRecognizer => _scaleRecognizer;
        public RotateGestureRecognizer RotateRecognizer => _rotateRecognizer;
    }
}
