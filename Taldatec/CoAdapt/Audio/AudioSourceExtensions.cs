/*
 * Estimates the seconds left in an AudioSource's clip, scaled by playback pitch.
 */
using UnityEngine;
public static class AudioSourceExtensions
{
    public static float GetClipRemainingTime(this AudioSource source)
    {
        var remainingTime = (source.clip.length - source.time) / source.pitch;

        // With negative pitch, length 10, time 4 and pitch -1 give 10 + (-6) = 4.
        if (source.pitch < 0)
        {
            return source.clip.length + remainingTime;
        }
        return remainingTime;
    }
}
