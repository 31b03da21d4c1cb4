/*
 * Advances a tutorial step when the selection tool reports a selected map element whose data
 * elementID equals the configured ID; selections of any other element are ignored.
 */
using System;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.UI.Tutorial;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class ContextMenuOpenedTutorialProgresser : TutorialProgresser
    {
        [SerializeField]
        private SelectionTool _selectionTool;
        [SerializeField]
        private ID _progressElementID;

        public override event EventHandler OnTutorialProgress;

        private void Awake()
        {
            // Subscribing in Awake means selections made before this component wakes are not seen.
            _selectionTool.OnElementSelected += SelectionToolOnElementSelected;
        }

        private void SelectionToolOnElementSelected(MapElement mapElement)
        {
            if (_progressElementID == mapElement.Data.elementID)
            {
                OnTutorialProgress?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
