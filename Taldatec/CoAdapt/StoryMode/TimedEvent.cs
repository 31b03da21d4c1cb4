/*
 * A one-shot timer that fires once time strictly passes start plus duration. It raises OnTimerEnd,
 * then runs OnTimerAction with its parameters, then clears both so later ticks do nothing. With
 * start 5 and duration 1, it fires on the first tick after 6.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.StoryMode
{
    public class TimedEvent
    {
        private float _startTime;
        private float _duration;

        private object _timerParams;

        public delegate void TimerEndedEvent(TimedEvent timedEvent);
        public delegate void TimerActionEvent(object parameters);

        public event TimerEndedEvent OnTimerEnd;
        public TimerActionEvent OnTimerAction;

        public TimedEvent(float startTime,float duration,object timerParams)
        {
            _startTime = startTime;
            _duration = duration;
            _timerParams = timerParams;
        }

        public void OnGameTick(float currentTime)
        {
            if(currentTime > _startTime + _duration)
            {
                OnTimerEnd?.Invoke(this);
                OnTimerAction?.Invoke(_timerParams);
                OnTimerEnd = null;
                OnTimerAction = null;
            }
        }
    }
}
