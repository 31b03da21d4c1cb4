/*
 * Keeps one persistent instance reachable through Instance and loads the main menu scene,
 * destroying the Host object first.
 */
using Taldatec.CoAdapt.Workshop;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
namespace Taldatec.CoAdapt.UI
{
    public class SceneLoader : MonoBehaviour
    {
        public static SceneLoader Instance { get; private set; }

        private void Awake()
        {
            // A later duplicate destroys its own object, leaving the first instance in place.
            if (Instance != null)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
            DontDestroyOnLoad(gameObject);
        }

        public void LoadMainMenu()
        {
            Destroy(FindObjectOfType<Host>().gameObject);
            SceneManager.LoadScene("MainMenu");
        }
    }
}
