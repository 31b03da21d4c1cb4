/*
 * Drives the building menu. A category button opens a pooled list of element buttons for one
 * category and subcategory, and clicking an element raises OnElementSelected with its spawning
 * data or, when that is null, its element data. Each element button is enabled only when current
 * money covers its rounded-up build cost, rechecked on every money update. Category, subcategory
 * and selected-element indices hold the menu state, with -1 meaning none. Switching to the
 * selection, demolish or tutorial selection tool clears the highlighted element.
 */
using System;
using System.Collections.Generic;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.UI.Tutorial;
using Taldatec.Localization_v2;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;


namespace Taldatec.CoAdapt.UI
{
    public class BuildingGroupSelector : MonoBehaviour
    {
        #region SubComponents

        [Serializable]
        public struct Category
        {
            [Serializable]
            public struct ElementList
            {
                [Serializable]
                public struct Elements
                {
                    public Sprite Sprite;
                    public SpawningData spawningData;

                    public ElementData elementData;
                }

                public Elements[] elements;
            }

            /// <summary>
            /// Each entry is one subcategory's element list, picked by _currentSubcategory.
            /// </summary>
            public ElementList[] Lists;
            /// <summary>
            /// The number of sprites, not of Lists, decides how many subcategory buttons are shown.
            /// </summary>
            public Sprite[] SubcategorySprites;
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Takes System.Object so one event can carry either SpawningData or ElementData.
        /// </summary>
        public delegate void ElementSelectedEvent(Object elementToPlace);

        /// <summary>
        /// Passes false when a category is toggled and true when a subcategory is picked.
        /// </summary>
        public delegate void MenuTabChanged(bool subCategory);

        public delegate void ToolSelectedEvent(Button button);

        #endregion

        #region Events

        public event MenuTabChanged OnMenuTabChanged;
        public event ToolSelectedEvent OnSelectTool;
        public event ElementSelectedEvent OnElementSelected;

        #endregion

        #region SerializedVariables

        /// <summary>
        /// Keys are built from indices: category 2 gives "UI.tools.BuildingGroups[2].Name", and its
        /// subcategory 1 gives "UI.tools.BuildingGroups[2].SubGroup[1].Name".
        /// </summary>
        private const string CATEGORY_NAME_TRANSLATION_PREFIX = "UI.tools.BuildingGroups[";
        private const string SUBCATEGORY_NAME_TRANSLATION_NAME = "].SubGroup[";
        private const string CATEGORY_NAME_TRANSLATION_SUFIX = "].Name";

        [SerializeField] private GeneralData _generalData;
        [SerializeField] private ToolSelector _toolSelector;

        [Header("Category")]
        [SerializeField] private TranslationTextElementScript _categoryName;
        [SerializeField] protected Button[] _categoryButtons;

        [SerializeField] private Color _categorySelectedColor = Color.grey;

        [Header("SubCategory")]
        [SerializeField] private GameObject _subcategoryGroup;
        [SerializeField] protected Button[] _subcategories;
        /// <summary>
        /// Indexed in step with _subcategories, so it needs at least as many entries as the largest
        /// SubcategorySprites array.
        /// </summary>
        [SerializeField] private Taldatec.CoAdapt.UI.UITooltip.UITooltipTriggerSimple[] _subcategoriesTooltipElements;

        [Header("ElementList")]
        [SerializeField] private GameObject _listGroup;
        [SerializeField] private RectTransform _listParent;
        [SerializeField] private ElementButton _elementPrefab;

        [Header("CategoryElements")]
        public BuildingCategories categories;

        #endregion

        #region PrivateVariables

        private int _currentCategory;
        private int _currentSubcategory;
        private int _currentSelectedElement;
        
        /// <summary>
        /// Pool of element buttons that grows to the longest list shown and is never shrunk; button
        /// i always reports index i.
        /// </summary>
        private List<ElementButton> _spawnedElements = new List<ElementButton>();

        #endregion

        #region Initializers

        private void Start()
        {
            AssignCategoriesListeners();
            // Money and reason are ignored; every visible element is rechecked against the new
            // balance.
            _generalData.OnMoneyUpdated += (money, reason) => UpdateElementsAvailability();
            _toolSelector.OnToolChanged += DeselectElement;

            _currentSelectedElement = -1;
            _currentCategory = -1;
        }

        public void UpdateElementsAvailability()
        {
            // Nothing to refresh while no category is open.
            if (_currentCategory < 0 || _currentSubcategory < 0)
                return;

            var elements = categories.List[_currentCategory].Lists[_currentSubcategory].elements;

            // Skips the refresh if the pool has fewer buttons than the list has elements, keeping
            // the index below in range.
            if (elements.Length > _spawnedElements.Count)
                return;

            for (int i = 0; i < elements.Length; i++)
            {
                _spawnedElements[i].button.interactable = IsElementAvailable(elements[i]);
            }
        }

        #endregion

        #region Category interaction

        protected virtual void AssignCategoriesListeners()
        {
            for (int i = 0; i < _categoryButtons.Length; i++)
            {
                // A C# for loop shares one variable across iterations, so each lambda needs its
                // own copy or every button would report the final value.
                var index = i;
                _categoryButtons[index].onClick.AddListener(() => ToggleCategory(index));
            }

            for (int i = 0; i < _subcategories.Length; i++)
            {
                int index = i;
                _subcategories[index].onClick.AddListener(() => SubcategorySelected(index));
            }
        }

        protected void ToggleCategory(int index)
        {
            OnMenuTabChanged?.Invoke(false);
            // Clicking the open category closes the list and subcategory bar; any other category
            // opens at subcategory 0.
            if (index == _currentCategory)
            {
                _listGroup.SetActive(false);
                _subcategoryGroup.SetActive(false);
                _currentCategory = -1;
            }
            else
            {
                _currentCategory = index;
                _currentSubcategory = 0;
                _listGroup.SetActive(true);
                SpawnElementsInList();
                ToggleSubcategoriesIfExits();
                _categoryName.ConfigElementKey = CATEGORY_NAME_TRANSLATION_PREFIX + index + CATEGORY_NAME_TRANSLATION_SUFIX;
            } 

            HighlightActiveCategoryButton();
        }

        private void SpawnElementsInList()
        {
            var elements = categories.List[_currentCategory].Lists[_currentSubcategory].elements;

            // Creates only the buttons the pool lacks: with 5 pooled and 7 elements, buttons 5 and
            // 6 are added.
            for (int i = _spawnedElements.Count; i < elements.Length; i++)
            {
                _spawnedElements.Add(Instantiate(_elementPrefab, _listParent));
                var index = i;
                _spawnedElements[_spawnedElements.Count-1]
                    .button.onClick.AddListener(() => ElementSelected(index));
            }
            
            // With 5 pooled and 3 elements, buttons 3 and 4 are hidden rather than destroyed.
            for (int i = elements.Length; i < _spawnedElements.Count; i++)
            {
                _spawnedElements[i].gameObject.SetActive(false);
            }
            
            for (int i = 0; i < elements.Length; i++)
            {
                _spawnedElements[i].GetComponent<ElementButton>().Setup(elements[i]);
                _spawnedElements[i].button.interactable = IsElementAvailable(elements[i]);
            }
        }

        protected virtual bool IsElementAvailable(Category.ElementList.Elements element)
        {
            // Cost is rounded up, so a build cost of 12.1 needs 13 money.
            return _generalData.HasEnoughMoneyForOperation(Mathf.CeilToInt(element.elementData.BuildCost));
        }

        private void ToggleSubcategoriesIfExits()
        {
            // The bar appears only when the category has more than one list.
            _subcategoryGroup.SetActive(categories.List[_currentCategory].Lists.Length > 1);
            for (int i = 0; i < categories.List[_currentCategory].SubcategorySprites.Length; i++)
            {
                _subcategories[i].gameObject.SetActive(true);
                _subcategories[i].image.sprite = categories.List[_currentCategory].SubcategorySprites[i];
                _subcategoriesTooltipElements[i].SetConfigKey(CATEGORY_NAME_TRANSLATION_PREFIX + _currentCategory + SUBCATEGORY_NAME_TRANSLATION_NAME + i + CATEGORY_NAME_TRANSLATION_SUFIX);
                _subcategories[i].interactable = true;
            }

            for (int i = categories.List[_currentCategory].SubcategorySprites.Length; i < _subcategories.Length; i++)
            {
                _subcategories[i].gameObject.SetActive(false);
            }

            // The active subcategory's button is disabled to mark it as current.
            _subcategories[_currentSubcategory].interactable = false;
        }

        private void HighlightActiveCategoryButton()
        {
            for (int i = 0; i < _categoryButtons.Length; i++)
            {
                // When no category is open (-1) every button is white.
                _categoryButtons[i].image.color = _currentCategory == i ? _categorySelectedColor : Color.white;
            }
        }

        protected void SubcategorySelected(int subcategory)
        {
            OnMenuTabChanged?.Invoke(true);
            // Re-enables the previous subcategory's button before disabling the new one.
            _subcategories[_currentSubcategory].interactable = true;
            _currentSubcategory = subcategory;
            _subcategories[_currentSubcategory].interactable = false;
            
            SpawnElementsInList();
        }

        #endregion

        #region ElementsInteraction

        private void ElementSelected(int index)
        {
            // Looked up from the indices current at click time, so a pooled button maps to
            // whatever list is showing.
            if (categories.List[_currentCategory].Lists[_currentSubcategory].elements[index].spawningData != null)
            {
                OnElementSelected?.Invoke(categories.List[_currentCategory].Lists[_currentSubcategory]
                    .elements[index].spawningData);
            }
            else
            {
                OnElementSelected?.Invoke(categories.List[_currentCategory].Lists[_currentSubcategory]
                    .elements[index].elementData);
            }
            
            // Only one element is highlighted at a time; the previous one is cleared first.
            if (_currentSelectedElement >= 0)
            {
                _spawnedElements[_currentSelectedElement].Deselect();
            }
            _spawnedElements[index].Select();
            _currentSelectedElement = index;
        }

        private void DeselectElement(Type type)
        {
            if (_currentSelectedElement < 0)
                return;
            
            // Other tool types, such as the building tools, keep the element highlighted.
            if (type == typeof(SelectionTool) || 
                type == typeof(DemolishTool) ||
                type == typeof(TutorialSelectionTool))
            {
                _spawnedElements[_currentSelectedElement].Deselect();
                _currentSelectedElement = -1;
            }
        }

        #endregion
    }
}
