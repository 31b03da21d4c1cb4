/*
 * Asks the SceneLoader singleton to load the main menu scene.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class ReturnToMenu : MonoBehaviour
    {
        public void LoadMenu()
        {
            SceneLoader.Instance.LoadMainMenu();
        }
    }
}
