/*
 * Tutorial prompt in the main menu that remembers a don't-show-again choice in PlayerPrefs. Yes
 * saves that choice and switches the menu to tutorial mode before loading it. No saves the choice
 * and closes the prompt.
 */
using Taldatec.CoAdapt.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
	public class StartTutorial : MonoBehaviour
	{
		[SerializeField] private Button _yesButton;
		[SerializeField] private Button _noButton;
		[SerializeField] private Toggle _dontShowAgainToggle;
		[SerializeField] private LoadingScreen _loadingScreen;
		
		private void Start()
		{
			// The prompt hides if the choice was saved as 1 or the menu already runs in tutorial
			// mode. PlayerPrefs.GetInt returns 0 for a missing key, so the prompt shows on first
			// run. The listeners are still added while hidden.
			if (LoadDontShowAgain() || MainMenuInitializer.Instance.InitConfiguration == MainMenuInitializer.InitConfig.Tutorial)
				gameObject.SetActive(false);
			
			_yesButton.onClick.AddListener(OnYesButtonClicked);
			_noButton.onClick.AddListener(() => SaveDontShowAgain(_dontShowAgainToggle.isOn));
			_noButton.onClick.AddListener(() => { gameObject.SetActive(false); });
		}
		
		/// <summary>
		/// The tutorial configuration is set before the loading screen is activated and asked to
		/// load the tutorial.
		/// </summary>
		private void OnYesButtonClicked()
		{
			SaveDontShowAgain(_dontShowAgainToggle.isOn);
			MainMenuInitializer.Instance.InitConfiguration = MainMenuInitializer.InitConfig.Tutorial;
			_loadingScreen.gameObject.SetActive(true);
			_loadingScreen.LoadTutorial(null);
			gameObject.SetActive(false);
		}
		
		private bool LoadDontShowAgain()
		{
			return PlayerPrefs.GetInt("ShowTutorialPopup") == 1;
		}
		
		/// <summary>
		/// Stores the toggle as 1 or 0 under the same key that LoadDontShowAgain reads.
		/// </summary>
		private void SaveDontShowAgain(bool value)
		{
			int toSave = value ? 1 : 0;
			PlayerPrefs.SetInt("ShowTutorialPopup", toSave);
		}
	}
}
