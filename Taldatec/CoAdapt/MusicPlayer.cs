/*
 * On Start, hands its track list to AudioManager, which plays the tracks in order and loops; the
 * list needs at least one clip.
 */
using Taldatec.CoAdapt.Audio;
using System.Collections.Generic;
using UnityEngine;

namespace Taldatec.CoAdapt
{
    public class MusicPlayer : MonoBehaviour
    {
        [SerializeField] private List<AudioClip> _tracks;

        private void Start()
        {
            AudioManager.Instance.PlayOnLoop(_tracks);
        }
    }
}
