/*
 * Drives the weather lighting. The rainy and sunny switches swap the skybox and reflection
 * texture, and they use DOTween to animate the rainy skybox material's exposure and tint and the
 * main light's intensity. The lerp methods run coroutines that ramp a global shader float between
 * 0 and 1 over a given duration.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Taldatec.CoAdapt.Graphics
{
    public class EnviromentLightingController : MonoBehaviour
    {
        [SerializeField]
        private Material _sunnyMaterial;

        [SerializeField]
        private Material _rainyMaterial;

        [SerializeField]
        private Light _mainDirectionalLight;

        [Space(5)]
        [SerializeField]
        private Texture _sunnyDayTexture;
        [SerializeField]
        private Texture _rainyDayTexture;

        public void ChangeToRainyDay(float duration)
        {
            RenderSettings.skybox = _rainyMaterial;
            // Both weather switches animate this same rainy material, so a rainy switch starts
            // from whatever exposure and tint the last sunny switch left on it.
            _rainyMaterial.DOFloat(0.8f, "_Exposure", duration);
            _rainyMaterial.DOVector(new Color(0.6f, 0.6f, 0.6f, 0.6f), "_Tint", duration);
            RenderSettings.customReflectionTexture = _rainyDayTexture;
            // The light fades in half the time, so with duration 4 it reaches zero after 2
            // seconds.
            _mainDirectionalLight.DOIntensity(0, duration / 2);
        }

        public void ChangeToSunnyDay(float duration)
        {
            // The skybox swap waits until 0.1 seconds after the tweens end (3.1 seconds for
            // duration 3), so the rainy sky is already brightened when the sunny one replaces it.
            DOVirtual.DelayedCall(duration + 0.1f, SwitchToSunnyMat);
            _rainyMaterial.DOFloat(2, "_Exposure", duration).SetEase(Ease.Linear);
            _rainyMaterial.DOVector(new Color(0.31f, 0.79f, 0.86f, 0.50f), "_Tint", duration).SetEase(Ease.Linear);
            _mainDirectionalLight.DOIntensity(1, duration).SetEase(Ease.Linear);
        }

        private void SwitchToSunnyMat()
        {
            RenderSettings.customReflectionTexture = _sunnyDayTexture;
            RenderSettings.skybox = _sunnyMaterial;
        }

        public void LerpInShaderKey(string key, float duration)
        {
            StartCoroutine(LerpShaderValueCoroutine(key, duration));
        }

        public void LerpOutShaderKey(string key, float duration)
        {
            StartCoroutine(LerpShaderValueReversedCoroutine(key, duration));
        }

        private IEnumerator LerpShaderValueCoroutine(string key, float duration)
        {
            // Each pass yields before writing, so the first value lands a frame later and every
            // value written inside the loop stays below 1, which is why 1 is set at the end. With
            // a duration of zero or less the loop is skipped and 1 is set at once.
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                yield return null;
                Shader.SetGlobalFloat(key, t / duration);
            }
            Shader.SetGlobalFloat(key, 1f);
        }

        private IEnumerator LerpShaderValueReversedCoroutine(string key, float duration)
        {
            // Mirrors the forward ramp by counting down, then ends on an exact 0.
            for (float t = duration; t > 0; t -= Time.deltaTime)
            {
                yield return null;
                Shader.SetGlobalFloat(key, t / duration);
            }
            Shader.SetGlobalFloat(key, 0f);
        }
    }
}
