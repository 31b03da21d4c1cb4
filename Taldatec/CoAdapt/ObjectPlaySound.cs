/*
 * Plays configured clips through AudioManager when its object reaches a chosen moment: pointer
 * hover, click or submit, Awake, Start, destruction, or a repeating timer. Each list entry pairs a
 * clip with one trigger, and each handler plays all entries whose trigger matches. Timer entries
 * get a coroutine started from Update, whose handle is written back into the list. Every returned
 * AudioSource is tracked so OnDestroy can remove those still present before playing the
 * destruction clips.
 */
using Taldatec.CoAdapt.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Taldatec.CoAdapt
{
    public class ObjectPlaySound : MonoBehaviour, IPointerClickHandler, ISubmitHandler, IPointerEnterHandler
    {
        public enum ActivationFunction
        {
            OnHover,
            OnClick,
            OnAwake,
            OnStart,
            OnDestroy,
            OnTimer
        }

        /// <summary>
        /// One list entry: _timer is the repeat interval in seconds for OnTimer entries, and a
        /// non-null _timerCoroutine marks a timer that is already running.
        /// </summary>
        [System.Serializable]
        internal struct ClipStruct
        {
            [SerializeField] public AudioClip _clip2Play;
            [SerializeField] public ActivationFunction _activationFunction;
            [ConditionalHide("_activationFunction", ActivationFunction.OnTimer)]
            [SerializeField] public float _timer;
            public Coroutine _timerCoroutine;
        }

        [SerializeField] private List<ClipStruct> _clips2Play = new List<ClipStruct>();

        /// <summary>
        /// Grows by one per played sound; entries that AudioManager has already destroyed stay in
        /// the list and compare equal to null.
        /// </summary>
        List<AudioSource> _audioSources;

        private void Awake()
        {
            _audioSources = new List<AudioSource>();

            foreach (ClipStruct clip in _clips2Play)
            {
                if(clip._activationFunction == ActivationFunction.OnAwake)
                {
                    PlaySound(clip._clip2Play);
                }
            }
        }

        private void Start()
        {
            foreach (ClipStruct clip in _clips2Play)
            {
                if (clip._activationFunction == ActivationFunction.OnStart)
                {
                    PlaySound(clip._clip2Play);
                }
            }
        }

        private void Update()
        {
            for (int i = 0; i < _clips2Play.Count; i++)
            {
                ClipStruct clip = _clips2Play[i];

                // Checked every frame, so a timer starts on the first Update in which its entry is
                // OnTimer and has no handle.
                if (clip._activationFunction == ActivationFunction.OnTimer && clip._timerCoroutine == null)
                {
                    clip._timerCoroutine = StartCoroutine(OnTimer(clip));
                    // ClipStruct is a struct, so clip is a copy; without writing it back the
                    // handle would be lost and a new coroutine would start every frame.
                    _clips2Play[i] = clip;
                }
            }
        }

        private void OnDestroy()
        {
            // Stops the timer coroutines so no new sounds are added while the list is being
            // cleaned.
            StopAllCoroutines();

            // Destroy AudioSources that are still playing
            foreach (AudioSource audioSource in _audioSources)
            {
                if (audioSource != null)
                {
                    // The sources are children of the AudioManager, not of this object, so without
                    // this they would keep playing after it is gone.
                    Destroy(audioSource.gameObject);
                }
            }
            _audioSources.Clear();

            // Played after the clear, so these destruction sounds are not cut off here;
            // AudioManager's own coroutine removes them when they finish.
            foreach (ClipStruct clip in _clips2Play)
            {
                if (clip._activationFunction == ActivationFunction.OnDestroy)
                {
                    PlaySound(clip._clip2Play);
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            foreach (ClipStruct clip in _clips2Play)
            {
                if (clip._activationFunction == ActivationFunction.OnHover)
                {
                    PlaySound(clip._clip2Play);
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            foreach (ClipStruct clip in _clips2Play)
            {
                if (clip._activationFunction == ActivationFunction.OnClick)
                {
                    PlaySound(clip._clip2Play);
                }
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            foreach (ClipStruct clip in _clips2Play)
            {
                // Submit reuses the OnClick entries, so keyboard or controller activation sounds
                // the same as a click.
                if (clip._activationFunction == ActivationFunction.OnClick)
                {
                    PlaySound(clip._clip2Play);
                }
            }
        }

        /// <summary>
        /// Plays once at once, then every _timer seconds; the entry is passed by value, so a later
        /// change to _timer does not reach a running timer.
        /// </summary>
        private IEnumerator OnTimer(ClipStruct clip)
        {
            PlaySound(clip._clip2Play);
            while (true)
            {
                yield return new WaitForSeconds(clip._timer);
                PlaySound(clip._clip2Play);
            }
        }

        private void PlaySound(AudioClip clip2Play)
        {
            AudioSource audioSource = AudioManager.Instance.PlaySound(clip2Play);
            _audioSources.Add(audioSource);
        }
    }
}
