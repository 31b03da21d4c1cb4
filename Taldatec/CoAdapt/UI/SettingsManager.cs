/*
 * Keeps the GameObject carrying this component alive across scene loads once Start has run.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class SettingsManager : MonoBehaviour
    {
        private void Start()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
