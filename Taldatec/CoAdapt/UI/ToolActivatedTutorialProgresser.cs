/*
 * Raises the tutorial progress event whenever the tool selector switches to a tool whose type
 * matches the assigned tool.
 */
using System;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.UI.Tutorial;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class ToolActivatedTutorialProgresser : TutorialProgresser
    {
        [SerializeField] 
        private ToolSelector _toolSelector;

        [SerializeField]
        private EditorTool _toolToProgress;
        

        public override event EventHandler OnTutorialProgress;

        private void Awake()
        {
            _toolSelector.OnToolChanged += ToolSelectorOnOnToolChanged;
        }

        private void ToolSelectorOnOnToolChanged(Type toolType)
        {
            // Compares exact runtime types, so a subclass of the assigned tool's type does not
            // count.
            if (toolType == _toolToProgress.GetType())
            {
                OnTutorialProgress?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
