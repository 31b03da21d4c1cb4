/*
 * Turns real seconds into game ticks while the timer runs and is not paused. Each tick raises
 * OnTimerTick with the time in game days and lets every timed event check it. With the defaults, a
 * 2-second day split into 24 ticks gives a tick every 2/24 ≈ 0.083 s. Timed events start at the
 * current game time and are dropped from the list when they raise their end event.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Taldatec.CoAdapt.StoryMode
{
    /// <summary>
    /// The story-mode clock: counts game days in ticks while the game runs and fires the timed events that are due.
    /// </summary>
    public class GameTimer : MonoBehaviour
    {
        #region Delegates

        public delegate void TimerTickEvent(float currentTime);

        #endregion

        [SerializeField] private float _dayLength = 2f;
        [SerializeField] private int _ticksPerDay = 24;

        #region Events

        public event TimerTickEvent OnTimerTick;

        #endregion

        #region Internals

        private readonly List<TimedEvent> _timedEvents = new List<TimedEvent>();
        private bool _isRunning;
        private bool _isPaused;
        private float _secondsSinceTick;
        private int _currentTick;

        #endregion

        #region Properties

        public int CurrentTick => _currentTick;

        /// <summary>Game days since the start.</summary>
        public float CurrentTime => (float)_currentTick / _ticksPerDay;

        #endregion

        #region UnityCycle

        private void Update()
        {
            if (!_isRunning || _isPaused)
            {
                return;
            }

            // Leftover seconds carry over: a 0.2 s frame at 0.083 s per tick runs two ticks and
            // keeps about 0.033 s.
            _secondsSinceTick += Time.deltaTime;
            float tickLength = _dayLength / _ticksPerDay;
            // A pause from a tick handler stops the remaining catch-up ticks of this frame.
            while (_secondsSinceTick >= tickLength && !_isPaused)
            {
                _secondsSinceTick -= tickLength;
                Tick();
            }
        }

        #endregion

        #region Public

        public void InitializeTimer()
        {
            _isRunning = true;
        }

        /// <summary>
        /// Sets only the tick count; the seconds already gathered toward the next tick are kept.
        /// </summary>
        public void SetTime(int tick)
        {
            _currentTick = tick;
        }

        public void Pause()
        {
            _isPaused = true;
        }

        public void Resume()
        {
            _isPaused = false;
        }

        public bool IsPaused()
        {
            return _isPaused;
        }

        public void StartNewTimer(float duration, TimedEvent.TimerActionEvent action, object parameters)
        {
            TimedEvent timedEvent = new TimedEvent(CurrentTime, duration, parameters);
            timedEvent.OnTimerAction = action;
            timedEvent.OnTimerEnd += RemoveTimer;
            _timedEvents.Add(timedEvent);
        }

        #endregion

        #region Private

        private void Tick()
        {
            _currentTick++;
            OnTimerTick?.Invoke(CurrentTime);

            // A copy is iterated so that events removed during this loop do not break the
            // enumeration.
            foreach (TimedEvent timedEvent in _timedEvents.ToArray())
            {
                timedEvent.OnGameTick(CurrentTime);
            }
        }

        private void RemoveTimer(TimedEvent timedEvent)
        {
            _timedEvents.Remove(timedEvent);
        }

        #endregion
    }
}
