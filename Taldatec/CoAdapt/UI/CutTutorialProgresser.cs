/*
 * Raises the tutorial progress event each time the cutting tool reports that a cut has ended,
 * passing this component as sender.
 */
using System;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.UI.Tutorial;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class CutTutorialProgresser : TutorialProgresser
    {
        [SerializeField] 
        private CutingTool _cutingTool;

        public override event EventHandler OnTutorialProgress;

        private void Awake()
        {
            _cutingTool.OnCutingEnded += () =>
            {
                OnTutorialProgress?.Invoke(this,EventArgs.Empty);
            };
        }
    }
}
