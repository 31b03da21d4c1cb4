/*
 * Drives the save dialog shown when map editing ends: the end button opens a naming panel, cancel
 * hides it, and save passes the typed name to GameSaver. Once saving finishes, the main menu is
 * loaded.
 */
using Taldatec.CoAdapt.Saver;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    public class EditorController : MonoBehaviour
    {
        [SerializeField] private Button _endEditingButton;
        [SerializeField] private RectTransform _nameSave;
        [SerializeField] private TMP_InputField _nameInputField;
        [SerializeField] private Button _saveAndExitButton;
        [SerializeField] private Button _cancelSavingButton;

        [SerializeField] private GameSaver _saver;

        private void Start()
        {
            _endEditingButton.onClick.AddListener(() =>
            {
                _nameSave.gameObject.SetActive(true);
            });

            _saveAndExitButton.onClick.AddListener(() =>
            {
                _saver.SaveMapState(_nameInputField.text);
            });

            _cancelSavingButton.onClick.AddListener(() =>
            {
                _nameSave.gameObject.SetActive(false);
            });

            _nameInputField.onValueChanged.AddListener((text) =>
            {
                // A name needs at least four characters, so "abc" keeps the button disabled and
                // "abcd" enables it.
                _saveAndExitButton.interactable = text.Length > 3;
            });

            // Disabled up front because the listener above runs only when the text changes.
            _saveAndExitButton.interactable = false;
            _nameSave.gameObject.SetActive(false);
            _saver.OnSaveFinished += SceneLoader.Instance.LoadMainMenu;
        }
    }
}
