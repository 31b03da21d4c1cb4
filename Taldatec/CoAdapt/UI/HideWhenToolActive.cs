/*
 * Makes a canvas group invisible while the selected tool's type matches the assigned tool's
 * runtime type, and fully visible for any other tool.
 */
using Taldatec.CoAdapt.MapEditor.Tools;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class HideWhenToolActive : MonoBehaviour
    {

        [SerializeField]
        private EditorTool _tool;
        [SerializeField]
        private ToolSelector _toolSelector;
        [SerializeField]
        private CanvasGroup _canvasGroup;

        void Awake()
        {
            _toolSelector.OnToolChanged += type =>
            {
                _canvasGroup.alpha = type == _tool.GetType() ? 0 : 1;
            };
        }

    }
}
