using System;
using UnityEngine;

namespace Taldatec.CoAdapt.UI.Tutorial
{
    /// <summary>
    /// a tutorial step's condition: raises OnTutorialProgress when the player has done what the step asks
    /// </summary>
    public abstract class TutorialProgresser : MonoBehaviour
    {
        /// <summary>
        /// Raise it with the progresser itself as sender; TutorialListener matches the sender
        /// against the current step.
        /// </summary>
        public abstract event EventHandler OnTutorialProgress;
    }
}
