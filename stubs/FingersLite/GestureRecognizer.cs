// Stand-in for FingersLite's gesture base (DigitalRubyShared; an Asset Store library not served here): touches,
// states and a recognizer fed with the touches on the screen once a frame, which moves through its states.
using System.Collections.Generic;
using System.Linq;

namespace DigitalRubyShared
{
    public enum GestureRecognizerState
    {
        Possible,
        Began,
        Executing,
        Ended,
        Failed
    }

    public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);

    /// <summary>A finger on the screen, in screen pixels (origin at the bottom left).</summary>
    public class GestureTouch
    {
        public GestureTouch(int id, float screenX, float screenY)
        {
            Id = id;
            ScreenX = screenX;
            ScreenY = screenY;
        }

        public int Id { get; }
        public float ScreenX { get; }
        public float ScreenY { get; }
    }

    public abstract class GestureRecognizer
    {
        private Dictionary<int, GestureTouch> _previous = new Dictionary<int, GestureTouch>();

        public GestureRecognizerState State { get; private set; }

        /// <summary>Raised on every state the gesture reaches, each update while it executes.</summary>
        public event GestureRecognizerStateUpdatedDelegate StateUpdated;

        /// <summary>Feeds the touches now on the screen; call once a frame, also with none. A gesture that
        /// ended or failed at the last call starts over.</summary>
        public void ProcessTouches(IEnumerable<GestureTouch> touches)
        {
            if (State == GestureRecognizerState.Ended || State == GestureRecognizerState.Failed)
            {
                State = GestureRecognizerState.Possible;
            }
            List<GestureTouch> current = touches.OrderBy(t => t.Id).ToList();
            Dictionary<int, GestureTouch> previous = _previous;
            _previous = current.ToDictionary(t => t.Id);
            OnTouches(current, previous);
        }

        protected abstract void OnTouches(List<GestureTouch> current, Dictionary<int, GestureTouch> previous);

        protected void SetState(GestureRecognizerState state)
        {
            State = state;
            StateUpdated?.Invoke(this);
        }

        protected bool IsActive => State == GestureRecognizerState.Began || State == GestureRecognizerState.Executing;

        /// <summary>Ends a gesture in progress (when its touches are gone).</summary>
        protected void EndIfActive()
        {
            if (IsActive)
            {
                SetState(GestureRecognizerState.Ended);
            }
        }

        /// <summary>Began once the measure passed the threshold, then Executing at every update.</summary>
        protected void Advance(bool thresholdPassed)
        {
            if (IsActive)
            {
                SetState(GestureRecognizerState.Executing);
            }
            else if (thresholdPassed)
            {
                SetState(GestureRecognizerState.Began);
            }
        }

        protected static bool SameTouches(List<GestureTouch> current, Dictionary<int, GestureTouch> previous)
        {
            return current.Count == previous.Count && current.All(t => previous.ContainsKey(t.Id));
        }

        protected static float Distance(float x1, float y1, float x2, float y2)
        {
            return (float)System.Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
        }
    }
}
