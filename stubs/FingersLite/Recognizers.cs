// Stand-in for FingersLite's tap, pan, scale and rotate recognizers (DigitalRubyShared; an Asset Store library not
// served here): each measures its gesture from the touches fed to ProcessTouches.
using System.Collections.Generic;
using System.Linq;

namespace DigitalRubyShared
{
    /// <summary>One finger down and up again without moving further than ThresholdUnits: Ended, with TapTouches.</summary>
    public class TapGestureRecognizer : GestureRecognizer
    {
        private GestureTouch _start;
        private bool _failed;

        public float ThresholdUnits { get; set; } = 10f;
        public List<GestureTouch> TapTouches { get; } = new List<GestureTouch>();

        protected override void OnTouches(List<GestureTouch> current, Dictionary<int, GestureTouch> previous)
        {
            if (current.Count > 0)
            {
                if (previous.Count == 0)
                {
                    _start = current[0];
                    _failed = false;
                }
                _failed |= current.Count > 1;
                return;
            }
            if (previous.Count == 0 || _start == null)
            {
                return;
            }
            GestureTouch last = previous.Values.First();
            if (!_failed && last.Id == _start.Id && Distance(_start.ScreenX, _start.ScreenY, last.ScreenX, last.ScreenY) <= ThresholdUnits)
            {
                TapTouches.Clear();
                TapTouches.Add(last);
                SetState(GestureRecognizerState.Ended);
            }
            else
            {
                SetState(GestureRecognizerState.Failed);
            }
            _start = null;
        }
    }

    /// <summary>Fingers moving together: DeltaX/DeltaY is the move of their centre (FocusX/FocusY) since the last update.</summary>
    public class PanGestureRecognizer : GestureRecognizer
    {
        private float _startX;
        private float _startY;

        public float ThresholdUnits { get; set; } = 2f;
        public float FocusX { get; private set; }
        public float FocusY { get; private set; }
        public float DeltaX { get; private set; }
        public float DeltaY { get; private set; }

        protected override void OnTouches(List<GestureTouch> current, Dictionary<int, GestureTouch> previous)
        {
            DeltaX = DeltaY = 0f;
            if (current.Count == 0)
            {
                EndIfActive();
                return;
            }
            float x = current.Average(t => t.ScreenX);
            float y = current.Average(t => t.ScreenY);
            if (!SameTouches(current, previous))
            {
                if (previous.Count == 0)
                {
                    _startX = x;
                    _startY = y;
                }
                FocusX = x;
                FocusY = y;
                return;
            }
            DeltaX = x - FocusX;
            DeltaY = y - FocusY;
            FocusX = x;
            FocusY = y;
            Advance(Distance(_startX, _startY, x, y) >= ThresholdUnits);
        }
    }

    /// <summary>Two fingers spreading or pinching: ScaleMultiplier is their distance over the last one.</summary>
    public class ScaleGestureRecognizer : GestureRecognizer
    {
        private float _startDistance;
        private float _distance;

        public float ThresholdUnits { get; set; } = 4f;
        public float ScaleMultiplier { get; private set; } = 1f;

        /// <summary>The spread change since the last update in percent: above zero apart, below zero together.</summary>
        public float ScaleMultiplierRange => (ScaleMultiplier - 1f) * 100f;

        protected override void OnTouches(List<GestureTouch> current, Dictionary<int, GestureTouch> previous)
        {
            ScaleMultiplier = 1f;
            if (current.Count < 2)
            {
                EndIfActive();
                return;
            }
            float d = Distance(current[0].ScreenX, current[0].ScreenY, current[1].ScreenX, current[1].ScreenY);
            if (!SameTouches(current, previous))
            {
                _startDistance = _distance = d;
                return;
            }
            ScaleMultiplier = _distance > 0f ? d / _distance : 1f;
            _distance = d;
            Advance(System.Math.Abs(d - _startDistance) >= ThresholdUnits);
        }
    }

    /// <summary>Two fingers turning: RotationDegreesDelta is the turn of the line between them since the last update
    /// (counter-clockwise positive).</summary>
    public class RotateGestureRecognizer : GestureRecognizer
    {
        private float _angle;
        private float _total;

        public float ThresholdDegrees { get; set; } = 2f;
        public float RotationDegreesDelta { get; private set; }

        protected override void OnTouches(List<GestureTouch> current, Dictionary<int, GestureTouch> previous)
        {
            RotationDegreesDelta = 0f;
            if (current.Count < 2)
            {
                EndIfActive();
                return;
            }
            float angle = (float)(System.Math.Atan2(current[1].ScreenY - current[0].ScreenY, current[1].ScreenX - current[0].ScreenX) * 180.0 / System.Math.PI);
            if (!SameTouches(current, previous))
            {
                _angle = angle;
                _total = 0f;
                return;
            }
            float delta = angle - _angle;
            delta -= 360f * (float)System.Math.Round(delta / 360f);
            RotationDegreesDelta = delta;
            _angle = angle;
            _total += delta;
            Advance(System.Math.Abs(_total) >= ThresholdDegrees);
        }
    }
}
