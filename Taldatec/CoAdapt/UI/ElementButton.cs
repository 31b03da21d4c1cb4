/*
 * Fills one element button with the element's sprite, a small icon for its kind and tooltip data.
 * Separate Select and Deselect calls tint the button grey or white.
 */
using static Taldatec.CoAdapt.UI.BuildingGroupSelector.Category.ElementList;
using Taldatec.CoAdapt.Data.MapElements;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    [RequireComponent(typeof(Button))]
    public class ElementButton : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField]
        private Image _typeImage;
        [SerializeField]
        private UITooltip.UITooltipTriggerBuild _uiTooltipTrigger;

        [Header("TypeSprites")]
        [SerializeField]
        private Sprite _pointTypeIcon;
        [SerializeField]
        private Sprite _lineTypeIcon;
        [SerializeField]
        private Sprite _gridTypeIcon;
        [SerializeField]
        private Sprite _areaTypeIcon;
        [SerializeField]
        private Sprite _buildingTypeIcon;

        [Space]
        [SerializeField]
        private Color _selectedColor = Color.grey;

        public Button button { get; private set; }
        private Sprite _normalSprite;

        private void Awake()
        {
            // The button is cached in Awake, so Setup, Select and Deselect must not run before
            // this object has awoken.
            button = GetComponent<Button>();
            _normalSprite = button.image.sprite;
        }

        public void Setup(Elements element)
        {
            // Activates the object, so a pooled, hidden button becomes visible when it is filled.
            gameObject.SetActive(true);
            button.image.sprite = element.Sprite;
            _typeImage.sprite = GetTypeSprite(element);
            _uiTooltipTrigger.SetElement(element.elementData);
        }

        public void Select()
        {
            button.image.color = _selectedColor;
        }

        public void Deselect()
        {
            button.image.color = Color.white;
        }

        /// <summary>
        /// Elements without spawning data get the building icon. Otherwise the icon is chosen by
        /// the exact runtime class name of the MapElement on the target prefab. A class whose name
        /// is not in the list, even a subclass of one listed, yields a null sprite.
        /// </summary>
        private Sprite GetTypeSprite(Elements element)
        {
            if (element.spawningData == null)
            {
                return _buildingTypeIcon;
            }
            return element.spawningData.TargetPrefab.GetComponent<MapElement>().GetType().Name switch
            {
                "AreaElement" => _areaTypeIcon,
                "BuildingElement" => _buildingTypeIcon,
                "LineElement" => _lineTypeIcon,
                "GridElement" => _gridTypeIcon,
                "PointElement" => _pointTypeIcon,
                _ => null
            };
        }
    }
}
