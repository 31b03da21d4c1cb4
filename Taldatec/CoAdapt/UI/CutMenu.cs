/*
 * Connects the cut tool's on-screen controls to a CutingTool and its CutIndicator. The cancel
 * button is shown only between the tool's cutting-started and cutting-ended events. When the
 * indicator reports that it is fully placed, a confirmation popup opens at the pointer. Confirming
 * asks the tool to make the cut, while cancelling resets the current cut and hides the popup, and
 * ending cutting hides both controls.
 */
using Taldatec.CoAdapt.MapEditor;
using Taldatec.CoAdapt.MapEditor.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    public class CutMenu : MonoBehaviour
    {
        [SerializeField] private CutingTool _cuttingTool;

        [SerializeField] private CutIndicator _cutIndicator;

        [SerializeField] private Button _cancelButton;
        [SerializeField] private RectTransform _confirmationPopup;
        [SerializeField] private Button _cutButton;
        [SerializeField] private Button _confirmationCancelButton;

        private void Awake()
        {
            // Both controls start hidden, and the tool's events show and hide them from then on.
            _cancelButton.gameObject.SetActive(false);
            _confirmationPopup.gameObject.SetActive(false);
            _cancelButton.onClick.AddListener(() => _cuttingTool.CloseCutTool());
            _confirmationCancelButton.onClick.AddListener(() => _cuttingTool.ResetCurrentCut());
            _confirmationCancelButton.onClick.AddListener(() => _confirmationPopup.gameObject.SetActive(false));
            _cutButton.onClick.AddListener(() => _cuttingTool.MakeObjectCut());

            _cuttingTool.OnCutingStarted += (() => { _cancelButton.gameObject.SetActive(true); });
            _cuttingTool.OnCutingEnded += (() => { _cancelButton.gameObject.SetActive(false); });
            _cuttingTool.OnCutingEnded += (() => { _confirmationPopup.gameObject.SetActive(false); ; });

            _cutIndicator.OnFullyPlaced += cutIndicator_OnFullyPlaced;
        }

        private void cutIndicator_OnFullyPlaced()
        {
            _confirmationPopup.gameObject.SetActive(true);

            _confirmationPopup.position = Input.mousePosition;            
        }
    }
}
