/*
 * Turns every message raised by a scenario loaded through StoryModeController into a log popup
 * titled "scenario message".
 */
using Taldatec.CoAdapt.StoryMode;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class StoryPopups : MonoBehaviour
    {
        [SerializeField] private StoryModeController _storyModeController;
        [SerializeField] private LogPopupsDisplayer _popupsDisplayer;

        private void Start()
        {
            // A new subscription is made for each loaded scenario, since each Scenario raises its
            // own message events.
            _storyModeController.OnScenarioLoaded += (Scenario scenario) =>
            {
                scenario.OnScenarioMessage += LogMessage;
            };
        }

        #region Log Popups
        private void LogMessage(string message)
        {
            _popupsDisplayer.MakeLogPopup(new LogPopupsDisplayer.PopupData("scenario message", message, 10.0f));
        }
        #endregion
    }
}
