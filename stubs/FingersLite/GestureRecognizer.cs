// Stand-in for FingersLite's gesture base (DigitalRubyShared; an Asset Store library not served here): touches,
// states and a recognizer whose state and StateUpdated event the game reads. Nothing here feeds touches (there is
// no touch screen), so a recognizer stays Possible and never raises StateUpdated.
namespace DigitalRubyShared
{
    /// <summary>
    /// FingersLite also has a Failed state; this stub lacks it.
    /// </summary>
    public enum GestureRecognizerState
    {
        Possible,
        Began,
        Executing,
        Ended
    }

    public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);

    /// <summary>A finger on the screen, in screen pixels (origin at the bottom left).</summary>
    public class GestureTouch
    {
        public float ScreenX { get; }
        public float ScreenY { get; }
    }

    public abstract class GestureRecognizer
    {
        public GestureRecognizerState State { get; }

        /// <summary>Raised on every state the gesture reaches, each update while it executes.</summary>
        public event GestureRecognizerStateUpdatedDelegate StateUpdated;
    }
}
