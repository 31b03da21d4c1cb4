/*
 * Start subscribes once to each distinct progresser in the steps and shows step 0. ShowStep is the
 * only place _currentStep changes, and it hides the confirm button while the step has a
 * progresser. Both handlers check the current step before calling NextStep, so an event from
 * another step's progresser, or a click during a progresser step, does nothing.
 */
using System;
using System.Linq;
using Taldatec.Localization_v2;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.Tutorial
{
    /// <summary>
    /// shows the tutorial's steps in their order: a step with a progresser moves on when it fires, a step without one
    /// when the player confirms; the last step goes back to the main menu
    /// </summary>
    public class TutorialListener : MonoBehaviour
    {
        [Serializable]
        public class Step
        {
            public string TextKey;
            public TutorialProgresser Progresser;
        }

        [SerializeField] private Step[] _steps;
        [SerializeField] private TranslationTextElementScript _stepText;
        [SerializeField] private Button _confirmButton;

        private int _currentStep;

        private void Start()
        {
            // Distinct keeps a progresser shared by several steps from being subscribed twice.
            // With steps A (none), B (P) and C (P), P is subscribed once, so one event at B moves
            // only to C, and the next event at C ends the tutorial.
            foreach (TutorialProgresser progresser in _steps.Select(step => step.Progresser).Where(progresser => progresser != null).Distinct())
            {
                progresser.OnTutorialProgress += ProgresserOnTutorialProgress;
            }

            _confirmButton.onClick.AddListener(ConfirmButtonOnClick);
            ShowStep(0);
        }

        private void ProgresserOnTutorialProgress(object sender, EventArgs e)
        {
            if ((TutorialProgresser)sender == _steps[_currentStep].Progresser)
            {
                NextStep();
            }
        }

        private void ConfirmButtonOnClick()
        {
            if (_steps[_currentStep].Progresser == null)
            {
                NextStep();
            }
        }

        private void NextStep()
        {
            if (_currentStep == _steps.Length - 1)
            {
                SceneLoader.Instance.LoadMainMenu();
                return;
            }

            ShowStep(_currentStep + 1);
        }

        private void ShowStep(int step)
        {
            _currentStep = step;
            _stepText.ConfigElementKey = _steps[step].TextKey;
            _confirmButton.gameObject.SetActive(_steps[step].Progresser == null);
        }
    }
}
