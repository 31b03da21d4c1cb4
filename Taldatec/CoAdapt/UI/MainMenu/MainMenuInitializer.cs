#region

using UnityEngine;

#endregion

namespace Taldatec.CoAdapt.UI.MainMenu
{
    /// <summary>
    /// it is a singleton because MainMenu should run only once
    /// run MainMenu only on the first loaded scene
    /// </summary>
    public class MainMenuInitializer : MonoBehaviour
    {
        public enum InitConfig
        {
            First,
            Normal,
            NewMap,
            NewMapFromWorkshop,
            Tutorial
        }

        public static MainMenuInitializer Instance { get; private set; }

        [HideInInspector] public InitConfig InitConfiguration;

        private void Awake()
        {
            // A later copy destroys itself, so the first instance and its InitConfiguration
            // survive scene loads.
            if (Instance != null)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }

            DontDestroyOnLoad(gameObject);

            // Runs once per surviving instance, so every run starts as First.
            InitConfiguration = InitConfig.First;
        }
    }
}
