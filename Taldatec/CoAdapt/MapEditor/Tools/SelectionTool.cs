/*
 * Lets the user pick a map element under the cursor with a left mouse press, or at a tap when a
 * tap gesture ends. It keeps one selected element, shown with a green outline. Each new selection
 * clears the previous outline first and then raises OnElementSelected. Clicking the element that
 * is already selected does nothing.
 */
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data.MapElements;
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor.Tools
{
	public class SelectionTool : EditorTool
	{
		public event ElementSelectedEvent OnElementSelected;
		public delegate void ElementSelectedEvent(MapElement mapElement);

		[SerializeField]
		private ObjectHighlighter _objectHighlighter;

		private MapElement _selectedElement;

		/// <summary>
		/// True only in the frame the left mouse button goes down.
		/// </summary>
		private bool SelectionInputRecived => Input.GetMouseButtonDown(0);

		/// <summary>
		/// Clearing the selection on disable removes the outline when another tool takes over.
		/// </summary>
		private void OnDisable()
		{
			if (base.enabled) { return; }

			DisableSelectedElement();
		}

		private void Update()
		{
			HandleSelectionMouse();
		}

		public void DisableSelectedElement()
		{
			if (_selectedElement == null) { return; }

			HighlightSelectedElement(_selectedElement, false);
			_selectedElement = null;
		}

		/// <summary>
		/// Uses Unity's == operator, so passing null returns true while nothing is selected.
		/// </summary>
		public bool CurrentElementEqual(MapElement element)
		{
			return element == _selectedElement;
		}

		protected override float GetOperationCost()
		{
			return 0f;
		}

		/// <summary>
		/// Runs every frame from Update and ignores the cursor while it is over UI.
		/// </summary>
		private void HandleSelectionMouse()
		{
			if (IsMouseOverUI) { return; }

			GetRaycastedObject(Input.mousePosition, out GameObject raycastedMouseObject);

			if (CheckIfMapElement(raycastedMouseObject, out MapElement mapElement))
			{
				CheckForMouseInput(mapElement);
			}
		}

		private void HandleSelectionTouch(DigitalRubyShared.GestureRecognizer gesture)
		{
			if (enabled == false) { return; }

			if (gesture.State == DigitalRubyShared.GestureRecognizerState.Ended && IsMouseOverUI == false)
			{
				// Uses the screen position of the first tap touch as the raycast point.
				GetRaycastedObject(new Vector3(_gestureRecognizer.TapRecognizer.TapTouches[0].ScreenX, _gestureRecognizer.TapRecognizer.TapTouches[0].ScreenY), out GameObject raycastedMouseObject);

				if (CheckIfMapElement(raycastedMouseObject, out MapElement mapElement))
				{
					if (mapElement != _selectedElement) { SelectElement(mapElement); }
				}
			}
		}

		private bool CheckIfMapElement(GameObject raycastedMouseObject, out MapElement mapElement)
		{
			mapElement = null;
			if (raycastedMouseObject == null) { return false; }

			return raycastedMouseObject.TryGetComponent(out mapElement);
		}

		private void CheckForMouseInput(MapElement mapElement)
		{
			if (SelectionInputRecived && mapElement != _selectedElement)
			{
				SelectElement(mapElement);
			}
		}

		/// <summary>
		/// Virtual, so derived tools can change what selecting does. The order matters: the old
		/// outline is cleared before the new element is stored and outlined, and listeners hear
		/// about it last.
		/// </summary>
		protected virtual void SelectElement(MapElement mapElement)
		{
			DisableSelectedElement();

			_selectedElement = mapElement;
			HighlightSelectedElement(mapElement, true);

			OnElementSelected?.Invoke(mapElement);
		}

		private void HighlightSelectedElement(MapElement element, bool isHighlighted)
		{
			if (isHighlighted)
			{
				_objectHighlighter.SetOutlineColor(OutlineRenderer.OutlineColor.green);
				_objectHighlighter.OutlineObject(element.gameObject);
			}
			else
			{
				_objectHighlighter.DisableOutline();
			}
		}

		private void OnDestroy()
		{
			_gestureRecognizer.TapRecognizer.StateUpdated -= HandleSelectionTouch;
		}
	}
}
