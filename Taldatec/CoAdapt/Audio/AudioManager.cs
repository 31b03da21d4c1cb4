/*
 * Keeps one persistent audio object that spawns a child AudioSource for each request from two
 * prefabs, and drives three mixer volume parameters from the game settings. One-shot sounds get a
 * coroutine that destroys their object after the value GetClipRemainingTime returns, while looped
 * music gets a coroutine that cycles through a clip list. GameSettingsManager.Instance must exist
 * by the time Start runs.
 */
using Taldatec.CoAdapt.Settings;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Taldatec.CoAdapt.Audio
{
    public class AudioManager : MonoBehaviour
    {
        private const string MASTER_VOLUME_PARAM = "MasterVolume";
        private const string MUSIC_VOLUME_PARAM = "MusicVolume";
        private const string SFX_VOLUME_PARAM = "SFXVolume";

        /// <summary>
        /// Set by the first instance to wake; any later copy destroys its own object, so callers
        /// always reach this one.
        /// </summary>
        public static AudioManager Instance;

        [SerializeField] private GameObject _audioPlayerPrefab;
        [SerializeField] private GameObject _musicPlayerPrefab;

        [SerializeField] private AudioMixer _audioMixer;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            // Spawned players are children of this object, so sounds that are still playing carry
            // across scene loads with it.
            DontDestroyOnLoad(gameObject);
        }


        private void Start()
        {
            GameSettingsManager.Instance.OnVolumeMasterChanged += value => SetMixerGroupValue(MASTER_VOLUME_PARAM, value);
            GameSettingsManager.Instance.OnVolumeMusicChanged += value => SetMixerGroupValue(MUSIC_VOLUME_PARAM, value);
            GameSettingsManager.Instance.OnVolumeSFXChanged += value => SetMixerGroupValue(SFX_VOLUME_PARAM, value);

            // Applies the current settings once, since the subscriptions above only react to later
            // changes.
            SetMixerGroupValue(MASTER_VOLUME_PARAM, GameSettingsManager.Instance.VolumeMaster);
            SetMixerGroupValue(MUSIC_VOLUME_PARAM, GameSettingsManager.Instance.VolumeMusic);
            SetMixerGroupValue(SFX_VOLUME_PARAM, GameSettingsManager.Instance.VolumeSFX);
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }

        public AudioSource PlaySound(AudioClip clip)
        {
            // Parented under the persistent manager rather than the caller, so the sound outlives
            // the object that asked for it.
            AudioSource audioSource = Instantiate(_audioPlayerPrefab, Instance.transform).GetComponent<AudioSource>();

            audioSource.volume = 0.5f;
            audioSource.clip = clip;
            audioSource.Play();

            StartCoroutine(QueueAudioSourceDestruction(audioSource));

            return audioSource;
        }

        public AudioSource PlayOnLoop(List<AudioClip> clips)
        {
            AudioSource audioSource = Instantiate(_musicPlayerPrefab, Instance.transform).GetComponent<AudioSource>();

            audioSource.volume = 0.5f;
            // An empty list throws here; the first clip starts at once and the coroutine continues
            // from index 1.
            audioSource.clip = clips[0];
            audioSource.Play();

            StartCoroutine(QueueNextClip(audioSource, clips, 1));

            return audioSource;
        }

        private IEnumerator QueueAudioSourceDestruction(AudioSource audioSource)
        {
            yield return new WaitForSeconds(audioSource.GetClipRemainingTime());

            // Unity's null check is also true for an object destroyed in the meantime, such as by
            // ObjectPlaySound.OnDestroy, so it is not destroyed twice.
            if (audioSource != null)
            {
                Destroy(audioSource.gameObject);
            }
        }

        /// <summary>
        /// Never ends by itself and stops only when the manager's coroutines stop. With three
        /// clips, i runs 1, 2, 3, 4 and plays indices 1, 2, 0, 1, so the list loops in order.
        /// </summary>
        private IEnumerator QueueNextClip(AudioSource audioSource, List<AudioClip> clips, int i)
        {
            while (true)
            {
                yield return new WaitForSeconds(audioSource.GetClipRemainingTime());
                audioSource.clip = clips[i++ % clips.Count];
                audioSource.Play();
            }
        }

        private void SetMixerGroupValue(string key, float value)
        {
            // Turns a linear value into a logarithmic mixer value: 1 gives 0, 0.1 gives -25, 0.01
            // gives -50, and 0 gives negative infinity.
            float result = Mathf.Log10(value) * 25f;
            _audioMixer.SetFloat(key, result);
        }
    }
}
