/*
 * Holds a reference to the game settings manager. When none was assigned in the Inspector, Start
 * falls back to the first GameSettingsManager found in the scene.
 */
using Taldatec.CoAdapt.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    public class SettingsUI : MonoBehaviour
    {
        #region Fields

        [SerializeField] private GameSettingsManager _settingsManager;
        
        
        #endregion
        
        #region Unity

        private void Start()
        {
            if (_settingsManager == null)
            {
                _settingsManager = FindObjectOfType<GameSettingsManager>();
            }
        }

        #endregion
    }
}
