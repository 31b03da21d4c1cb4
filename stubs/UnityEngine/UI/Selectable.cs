// Stand-in for UnityEngine.UI.Selectable (Unity is not available here): a UI control that can be made non-interactable.
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public virtual bool IsInteractable() => m_Interactable && isActiveAndEnabled;
    }
}
