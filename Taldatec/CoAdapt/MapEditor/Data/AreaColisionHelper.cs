/*
 * Keeps a list of the map elements sitting on an area element and notifies that area through
 * InvokeModifiedEvent on every add or remove. The rest of the class answers queries over that
 * list: whether elements are on top, which ones are plain GridElements, which ones reject a tag,
 * and the summed sizes of GridElements. PointBuildingTool registers each placed element here
 * through AddToCollisionHelper.
 */
using Taldatec.CoAdapt.Data.MapElements;
using System.Collections.Generic;
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor.Data
{
    /// <summary>
    /// Attach this to Element as a component, less required
    /// </summary>
    [RequireComponent(typeof(AreaElement))]
    public class AreaColisionHelper : MonoBehaviour
    {
        /// <summary>
        /// Filled only by AddElementOnTop and shrunk only by RemoveElement; duplicates are not
        /// rejected here, and HasElement lets a caller check first.
        /// </summary>
        private List<MapElement> _elementsOnTop;
        private AreaElement _elementBase;

        public bool HasElementOnTop { get => _elementsOnTop.Count > 0; }
        /// <summary>
        /// Exact type match, so subclasses of GridElement are left out; each access builds a new
        /// list.
        /// </summary>
        public List<MapElement> GridElements { get => _elementsOnTop.FindAll(element => element.GetType() == typeof(GridElement)); }
        public List<MapElement> GetElementsOnTop { get => _elementsOnTop; }

        /// <summary>
        /// Every member reads these two fields, so none of them may be used before Awake has run.
        /// </summary>
        private void Awake()
        {
            _elementsOnTop = new List<MapElement>();
            _elementBase = GetComponent<AreaElement>();
        }

        //we dont want same object to be there twice so we check for gameobject instead on mapElements which derive from the same base and fail to find actual gameobject of an element.
        public bool HasElement(GameObject gameObj) => _elementsOnTop.Exists(obj => obj.gameObject == gameObj);

        public void AddElementOnTop(MapElement element)
        {
            _elementsOnTop.Add(element);
            _elementBase.InvokeModifiedEvent();
        }

        /// <summary>
        /// Adding a list notifies the base area once, while adding the same items one by one fires
        /// the event once per item.
        /// </summary>
        public void AddElementOnTop(List<MapElement> element)
        {
            _elementsOnTop.AddRange(element);
            _elementBase.InvokeModifiedEvent();
        }

        /// <summary>
        /// The out list is always assigned, and it is empty when every element allows the tag.
        /// </summary>
        public bool HasElementWhichCantBePlacedOnTag(string tag, out List<MapElement> elements) 
            => (elements = _elementsOnTop.FindAll(element => !element.Data.IsTagAllowed(tag))).Count > 0;

        public bool HasCarvingElementInConstructionOnTop() => _elementsOnTop.Exists(element => element.GetType() == typeof(GridElement) && element.InConstruction);

        public void RemoveElement(MapElement element)
        {
            _elementsOnTop.Remove(element);
            _elementBase.InvokeModifiedEvent();
        }

        /// <summary>
        /// Sums Size over GridElements that allow the tag; with sizes 2 and 3 where only the first
        /// allows it, the result is 2.
        /// </summary>
        public float AllowedCarvingElementsSize(string tag)
        {
            List<MapElement> elementsAllowedOnItter = GridElements.FindAll(element => element.Data.IsTagAllowed(tag));
            float sizeAllowedOnItter = 0;
            foreach (var element in elementsAllowedOnItter)
            {
                sizeAllowedOnItter += element.Size;
            }
            return sizeAllowedOnItter;
        }

        public float CarvingElementsSize()
        {
            List<MapElement> elements = GridElements;
            float sizeOnItter = 0;
            foreach (var element in elements)
            {
                sizeOnItter += element.Size;
            }
            return sizeOnItter;
        }
    }
}
