// Stand-in for UnityEngine.UI.Selectable (Unity is not available here): a UI control that can be made non-interactable
// and selected.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Image m_Image;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        /// <summary>The image the control tints: the one on its object, made there if the scene left it out.</summary>
        public Image image
        {
            get => m_Image != null ? m_Image : m_Image = GetComponent<Image>() ?? gameObject.AddComponent<Image>();
            set => m_Image = value;
        }

        public virtual bool IsInteractable() => m_Interactable && isActiveAndEnabled;

        public virtual void Select()
        {
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }
    }
}
