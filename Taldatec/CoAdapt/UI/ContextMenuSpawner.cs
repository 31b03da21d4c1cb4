/*
 * Opens a context menu when the selection tool picks a map element and keeps at most one menu
 * open. Each new menu is added to the list, and when more than one exists the oldest is destroyed.
 * Menus report closing through OnClose, which removes them from the list and deselects their
 * element. Switching to any tool other than the selection tool closes the oldest open menu.
 */
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.StoryMode;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class ContextMenuSpawner : MonoBehaviour
    {
        [SerializeField] private GameObject _contextMenuPrefab;

        [SerializeField] private SelectionTool _selectionTool;
        [SerializeField] private ToolSelector _toolSelector;

        private List<ContextMenu> _spawnedMenus;
        /// <summary>
        /// Alternates between 0 and 1, and a new menu's panel is shifted by -10 pixels on both axes
        /// when it is 1. Example: the first menu gets 0, the second (-10, -10) and the third 0
        /// again.
        /// </summary>
        private int _lastOffset;

        private void Start()
        {
            _spawnedMenus = new List<ContextMenu>();
            _selectionTool.OnElementSelected += SpawnContextMenu;
            _toolSelector.OnToolChanged += ToolSelectorOnToolChanged;
        }

        private void SpawnContextMenu(MapElement element)
        {
            // Can't spawn menu if not active or exists already
            if (!isActiveAndEnabled || _spawnedMenus.Exists(menu => menu.IsSpawned(element)))
                return;

            _spawnedMenus.Add(Instantiate(_contextMenuPrefab, transform).GetComponent<ContextMenu>());

            _spawnedMenus[^1].transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition +=
                new Vector2(-10 * _lastOffset,
                    -10 * _lastOffset); // sets menus ontop of the previous one to be visible. Offsets by 10 pixels

            _spawnedMenus[^1].SetData(element);
            // Subscribed after SetData, so this handler fires on later closes, including a close
            // caused by the element's removal.
            _spawnedMenus[^1].OnClose += HandleMenuClosed;

            // lastOffset is used to discern odd and even spawning so next created menu is set on the opposite corner than previously spawned menu
            _lastOffset = (_lastOffset + 1) % 2;
            if (_spawnedMenus.Count > 1)
            {
                // The oldest entry is index 0, so the menu just spawned stays open.
                RemoveFirstMenu();
            }
        }

        private void RemoveFirstMenu()
        {
            // Destroyed directly rather than through CloseMenu, so OnClose is not raised and
            // HandleMenuClosed does not run for this menu.
            var menu = _spawnedMenus[0];
            _spawnedMenus.RemoveAt(0);
            Destroy(menu.gameObject);
        }

        private void HandleMenuClosed(ContextMenu menu)
        {
            RemoveMenuFromList(menu);
            // Deselects only if the selection still points at this menu's element.
            if (_selectionTool.CurrentElementEqual(menu.Element))
            {
                _selectionTool.DisableSelectedElement();
            }

            if (_spawnedMenus.Count == 0)
            {
                // The next menu starts unshifted once no menus remain.
                _lastOffset = 0;
            }
        }

        private void ToolSelectorOnToolChanged(Type tooltype)
        {
            if (tooltype != typeof(SelectionTool) && _spawnedMenus.Count > 0)
            {
                RemoveFirstMenu();
            }
        }

        private void RemoveMenuFromList(ContextMenu menu)
        {
            _spawnedMenus.Remove(menu);
        }
    }
}
