// Stand-in for FingersLite's tap, pan, scale and rotate recognizers (DigitalRubyShared; an Asset Store library not
// served here): the measures the game reads; with no touches fed they keep their resting values.
using System.Collections.Generic;

namespace DigitalRubyShared
{
    /// <summary>One finger down and up again without moving: Ended, with TapTouches.</summary>
    public class TapGestureRecognizer : GestureRecognizer
    {
        public List<GestureTouch> TapTouches { get; } = new List<GestureTouch>();
    }

    /// <summary>Fingers moving together: DeltaX/DeltaY is the move of their centre since the last update.</summary>
    public class PanGestureRecognizer : GestureRecognizer
    {
        public float DeltaX { get; }
        public float DeltaY { get; }
    }

    /// <summary>Two fingers spreading or pinching.</summary>
    public class ScaleGestureRecognizer : GestureRecognizer
    {
        /// <summary>The spread change since the last update in percent: above zero apart, below zero together.</summary>
        public float ScaleMultiplierRange { get; }
    }

    /// <summary>Two fingers turning: RotationDegreesDelta is the turn of the line between them since the last update
    /// (counter-clockwise positive).</summary>
    public class RotateGestureRecognizer : GestureRecognizer
    {
        public float RotationDegreesDelta { get; }
    }
}
