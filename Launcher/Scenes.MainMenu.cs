/*
 * Builds the main menu scene's objects in code and wires them together through SetGameField.
 * BuildMainMenuScreen creates the canvas, one template holder and one GameLoader. It builds the
 * loading screen before the panels because the new game, load, workshop and tutorial parts all
 * take it as a field. Each panel builder creates widgets under the MainOptions object, fills the
 * component's fields and returns the result of Widgets, which is stored in the MainOptions field
 * of the same name. The GameLoader and the template holder are shared by the map choices, the
 * saves table and the workshop builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.Settings;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.CoAdapt.UI;
using Taldatec.CoAdapt.UI.MainMenu;
using Taldatec.CoAdapt.Workshop;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.VFX;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// The main menu's screen: MainOptions with its buttons and panels (new game, load, workshop, settings, help), the
    /// loading screen and the tutorial offer, on a canvas the size of the screen. The panels wait faded out, as the scene
    /// holds them; the rows the panels copy wait under an inactive holder.
    /// </summary>
    public static partial class Scenes
    {
        private static void BuildMainMenuScreen(Client client, Host host)
        {
            Transform canvas = Canvas("Canvas");
            Transform prefabs = new GameObject("MainMenuPrefabs").transform;
            // The holder is deactivated before anything is parented to it, so every template
            // created under it is inactive from the start and never shows in the menu.
            prefabs.gameObject.SetActive(false);
            // This single loader instance is handed to the prepared and user map choices, the
            // saves table content and the workshop builder.
            var gameLoader = new GameObject("GameLoader").AddComponent<GameLoader>();

            // Built before every panel, since the panels and the tutorial receive it. It is
            // deactivated only after its client field is set, so it stays hidden until something
            // shows it.
            var loadingScreen = Widgets(Ui<LoadingScreen>(canvas, "LoadingScreen"));
            SetGameField(loadingScreen, "_client", client);
            loadingScreen.gameObject.SetActive(false);

            var options = Widgets(Ui<MainOptions>(canvas, "MainOptions"));
            // Each pair names a button child of MainOptions, found by name, and the translation
            // key of its label. The workshop button keeps the object name _multiplayerButton.
            foreach ((string button, string key) in new[] { ("_newGameButton", "UI.mainMenu.newGamePanel.NewGame"),
                ("_loadGameButton", "UI.mainMenu.loadGamePanel.LoadGame"), ("_multiplayerButton", "UI.mainMenu.workshopPanel.WorkshopMode"),
                ("_settingsButton", "common.Settings"), ("_helpButton", "UI.pause.Help"), ("_exitButton", "common.ExitGame") })
            {
                Label(options.transform.Find(button), key);
            }
            // Each builder returns its configured panel, and that panel goes into the MainOptions
            // field with the same name as the panel object.
            SetGameField(options, "_newGamePanel", BuildNewGamePanel(options.transform, prefabs, loadingScreen, gameLoader));
            SetGameField(options, "_loadGamePanel", BuildLoadGamePanel(options.transform, prefabs, loadingScreen, gameLoader));
            // The workshop panel gets its loading screen and host before BuildWorkshopPanel fills
            // its contents. Widgets runs on it only after that, just before it is stored in
            // MainOptions.
            var workshop = Panel<WorkshopPanel>(options.transform, "_multiplayerPanel");
            SetGameField(workshop, "_loadingScreen", loadingScreen);
            SetGameField(workshop, "_host", host);
            BuildWorkshopPanel(workshop, prefabs, loadingScreen, gameLoader, client, host);
            SetGameField(options, "_multiplayerPanel", Widgets(workshop));
            SetGameField(options, "_settingsPanel", BuildSettingsPanel(options.transform));
            // The two help panels come from the same helper and differ only in object name and
            // text key.
            SetGameField(options, "_helpPanel", HelpPanel(options.transform, "_helpPanel", "UI.pause.HelpText"));
            SetGameField(options, "_helpPanelMobile", HelpPanel(options.transform, "_helpPanelMobile", "UI.pause.HelpTextMobile"));

            // The tutorial offer sits directly on the canvas beside MainOptions, not inside it.
            // Its text label is added under the object Widgets returns.
            var tutorial = Ui<StartTutorial>(canvas, "StartTutorial");
            SetGameField(tutorial, "_loadingScreen", loadingScreen);
            Label(Widgets(tutorial).transform, "UI.mainMenu.TutorialText");
            foreach ((string widget, string key) in new[] { ("_yesButton", "common.Yes"), ("_noButton", "common.No"), ("_dontShowAgainToggle", "UI.mainMenu.DontShowAgain") })
            {
                Label(tutorial.transform.Find(widget), key);
            }
            // Runs last, after all the widgets above exist under the canvas and the template
            // holder, both of which it receives.
            ClickSounds(canvas, prefabs);
        }

        /// <summary>
        /// Builds the new game flow's steps as sibling objects under the panel: map choice, area
        /// boundaries, game mode and scenario choice. Each step's root object or buttons go into
        /// the panel's fields.
        /// </summary>
        private static NewGamePanel BuildNewGamePanel(Transform parent, Transform prefabs, LoadingScreen loadingScreen, GameLoader gameLoader)
        {
            var panel = Panel<NewGamePanel>(parent, "_newGamePanel");
            SetGameField(panel, "_loadingScreen", loadingScreen);

            // The map choice: prepared maps, the player's maps (each choice's own button goes on to the game mode) or a new area.
            Transform mapChoice = Ui<RectTransform>(panel.transform, "_mapChoice");
            // MapChoices writes the choose buttons straight into the panel's fields, so it needs
            // the panel as well as the map choice parent.
            MapChoices(panel, mapChoice, prefabs, gameLoader);
            // The add-new-map button is a child of the map choice object, next to the prepared and
            // user choices.
            SetGameField(panel, "_addNewMapButton", Ui<Button>(mapChoice, "_addNewMapButton"));
            SetGameField(panel, "_mapChoice", mapChoice.gameObject);

            MapBoundariesChoice boundaries = BuildMapBoundariesChoice(panel.transform);
            SetGameField(panel, "_mapBoundariesChoice", boundaries.gameObject);
            // The confirm button is looked up by name inside the boundaries object, so that object
            // must have a child named _chooseButton.
            SetGameField(panel, "_confirmBoundariesButton", boundaries.transform.Find("_chooseButton").GetComponent<Button>());

            Transform gameMode = Ui<RectTransform>(panel.transform, "_gameModeChoice");
            SetGameField(panel, "_gameModeChoice", gameMode.gameObject);
            SetGameField(panel, "_storyModeButton", Ui<Button>(gameMode, "_storyModeButton"));
            SetGameField(panel, "_sandboxModeButton", Ui<Button>(gameMode, "_sandboxModeButton"));

            var scenarios = Ui<ScenarioChoice>(panel.transform, "_scenarioChoice");
            // The scenario list is given to the choice, while its rows are copied from the
            // ScenarioRow template in the inactive holder.
            SetGameField(scenarios, "_scenarios", ScenarioAssets());
            SetGameField(scenarios, "_rowPrefab", Widgets(Ui<ScenarioRow>(prefabs, "ScenarioRow")));
            SetGameField(panel, "_scenarioChoice", Widgets(scenarios));
            return Widgets(panel);
        }

        /// <summary>
        /// The prepared maps and the player's maps (a map's deletion asked first), each with its choose button, which the
        /// panel's field of that name gets (the new game panel's and the workshop's host).
        /// </summary>
        private static void MapChoices(Component panel, Transform parent, Transform prefabs, GameLoader gameLoader)
        {
            var prepared = Ui<PreparedMapChoice>(parent, "PreparedMapChoice");
            SetGameField(prepared, "_gameLoader", gameLoader);
            SetGameField(prepared, "_mapRowPrefab", Widgets(Ui<PreparedMapRow>(prefabs, "PreparedMapRow")));
            // The prepared choice's button is looked up after Widgets runs on it, so a child named
            // _chooseMapButton must exist by then. The user choice's button below is named
            // _chooseButton instead.
            SetGameField(panel, "_choosePreparedMapButton", Widgets(prepared).transform.Find("_chooseMapButton").GetComponent<Button>());
            var user = Ui<UserMapChoice>(parent, "UserMapChoice");
            SetGameField(user, "_gameLoader", gameLoader);
            SetGameField(user, "_mapRowPrefab", Widgets(Ui<UserMapRow>(prefabs, "UserMapRow")));
            // The delete confirmation is a child of the user choice, and the choice receives both
            // that object and its delete and close buttons.
            var areYouSure = Ui<RectTransform>(user.transform, "_areUSureGO");
            SetGameField(user, "_areUSureGO", areYouSure.gameObject);
            SetGameField(user, "_deleteAreUSureButton", Ui<Button>(areYouSure, "_deleteAreUSureButton"));
            SetGameField(user, "_closeAreUSureButton", Ui<Button>(areYouSure, "_closeAreUSureButton"));
            // Label returns the text element, so one call both creates the empty-list message and
            // assigns it.
            SetGameField(user, "_noUserMapsText", Label(user.transform, "UI.mainMenu.newGamePanel.NoUserMaps", "_noUserMapsText"));
            SetGameField(panel, "_chooseUserMapButton", Widgets(user).transform.Find("_chooseButton").GetComponent<Button>());
        }

        /// <summary>
        /// The area's choice: a 5 x 5 tile map (100 px a tile) that scrolls, four pins on it, the line and the dimensions
        /// between them; the search, zoom and choose buttons, the coordinates and the error message.
        /// </summary>
        private static MapBoundariesChoice BuildMapBoundariesChoice(Transform parent)
        {
            var boundaries = Ui<MapBoundariesChoice>(parent, "_mapBoundariesChoice");
            var view = Ui<MapScrollRect>(boundaries.transform, "Map");
            var map = Ui<RectTransform>(view.transform, "_mapRectTransform");
            // 500 x 500 fits five 100 px tiles in each direction.
            map.sizeDelta = new Vector2(500f, 500f);
            // The scroll view's m_Content field receives the tile map, making it the content that
            // scrolls inside Map.
            SetGameField(view, "m_Content", map);
            SetGameField(boundaries, "_mapRectTransform", map);
            SetGameField(boundaries, "_mapImages", Enumerable.Range(0, 25).Select(i =>
            {
                var tile = Ui<RawImage>(map, "Tile");
                tile.rectTransform.sizeDelta = new Vector2(100f, 100f);
                // Tiles are laid out row by row from the top left, centred on the middle tile. For
                // example, i = 0 lands at (-200, 200), i = 12 at (0, 0) and i = 24 at (200, -200).
                tile.rectTransform.anchoredPosition = new Vector2((i % 5 - 2) * 100f, (2 - i / 5) * 100f);
                return tile;
            }).ToArray());

            // The pins start on the middle tile's corners; each moves the pins that share its x and its y.
            MapPin Pin(string name, float x, float y)
            {
                // Each pin is a child of the map, so it scrolls with the map. A marker named after
                // the pin is made on the boundaries object and given the pin's transform, and the
                // pin is stored in the boundaries field of the same name.
                var pin = Ui<MapPin>(map, name);
                ((RectTransform)pin.transform).anchoredPosition = new Vector2(x, y);
                SetGameField(pin, "_boundsRectTransform", map);
                SetGameField(Ui<PinFollow>(boundaries.transform, name + "Marker"), "_pin", pin.transform);
                SetGameField(boundaries, name, pin);
                return pin;
            }
            MapPin botLeft = Pin("_botLeftPin", -50f, -50f), botRight = Pin("_botRightPin", 50f, -50f);
            MapPin topRight = Pin("_topRightPin", 50f, 50f), topLeft = Pin("_topLeftPin", -50f, 50f);
            // For each pin, the one above or below it shares its x and the one beside it shares
            // its y. For example, botLeft (-50, -50) shares x with topLeft (-50, 50) and y with
            // botRight (50, -50).
            foreach ((MapPin pin, MapPin sameX, MapPin sameY) in new[] { (botLeft, topLeft, botRight), (botRight, topRight, botLeft), (topRight, botRight, topLeft), (topLeft, botLeft, topRight) })
            {
                SetGameField(pin, "_sameX", sameX.transform);
                SetGameField(pin, "_sameY", sameY.transform);
            }
            SetGameField(boundaries, "_lineRenderer", Ui<UILineRenderer>(map, "_lineRenderer"));
            // Width is measured from botLeft to botRight and height from botLeft to topLeft, each
            // tagged with the matching ValueType.
            foreach ((string name, MapPin other, MapDimensionValue.ValueType type) in new[] { ("_boundaryWidth", botRight, MapDimensionValue.ValueType.Horizontal), ("_boundaryHeight", topLeft, MapDimensionValue.ValueType.Vertical) })
            {
                var dimension = Ui<MapDimensionValue>(map, name);
                SetGameField(dimension, "_pin1", botLeft.transform);
                SetGameField(dimension, "_pin2", other.transform);
                SetGameField(dimension, "_type", type);
                SetGameField(boundaries, name, Widgets(dimension));
            }
            // A line from the area's height value down to the map's lower edge.
            SetGameField(Ui<HeightIndicatorListener>(map, "HeightLine"), "_heightIndicator", map.Find("_boundaryHeight"));
            return Widgets(boundaries);
        }

        /// <summary>
        /// The scenario assets the scenario choice lists. The game scene's story controller plays the chosen one, so its
        /// prefabs are kept out of the scenes, as Unity keeps an asset's prefabs.
        /// </summary>
        private static List<ScenarioDataHolder> ScenarioAssets()
        {
            Transform prefabs = new GameObject("ScenarioAssets").transform;
            // ToList enumerates the scenario prefabs before MakePrefab runs, so every scenario
            // object already exists under the holder when the holder is made a prefab.
            List<ScenarioDataHolder> scenarios = ScenarioPrefabs(new DataAssets(), prefabs).ToList();
            Engine.MakePrefab(prefabs.gameObject);
            return scenarios;
        }

        /// <summary>The saved games' table (number, name, date, scenario), the save a row shows, its load and delete.</summary>
        private static LoadGamePanel BuildLoadGamePanel(Transform parent, Transform prefabs, LoadingScreen loadingScreen, GameLoader gameLoader)
        {
            var panel = Panel<LoadGamePanel>(parent, "_loadGamePanel");
            // The table object also gets a TableContentSaves component. It is fetched next and
            // given to the table, and later to the panel.
            var table = Ui<Table>(panel.transform, "_table", typeof(TableContentSaves));
            var content = table.GetComponent<TableContentSaves>();
            SetGameField(content, "_gameLoader", gameLoader);
            SetGameField(table, "_content", content);
            // The column widths add up to 1.0 (0.1 + 0.4 + 0.3 + 0.2). Only the scenario column
            // has Localization set.
            SetGameField(table, "_columns", new List<Table.Column>
            {
                new Table.Column { TranslationKey = "ID", Width = 0.1f }, new Table.Column { TranslationKey = "Name", Width = 0.4f },
                new Table.Column { TranslationKey = "SaveDate", Width = 0.3f }, new Table.Column { TranslationKey = "Scenario", Width = 0.2f, Localization = true }
            });
            // The header, row, bar and text templates all live in the inactive holder, and the
            // text template also carries a translation component.
            SetGameField(table, "_headerContainer", Ui<Image>(prefabs, "Header").rectTransform);
            SetGameField(table, "_rowContainer", Ui<Button>(prefabs, "Row"));
            SetGameField(table, "_bar", Ui<RectTransform>(prefabs, "Bar"));
            SetGameField(table, "_text", Ui<TextMeshProUGUI>(prefabs, "Text", typeof(TranslationTextElementScript)));
            SetGameField(table, "_emptyTableText", Label(table.transform, "UI.mainMenu.loadGamePanel.NoSaves", "_emptyTableText"));
            // Widgets runs on the table here, before it is assigned to the panel; its return value
            // is not kept.
            Widgets(table);

            SetGameField(panel, "_loadingScreen", loadingScreen);
            SetGameField(panel, "_table", table);
            SetGameField(panel, "_tableContentSaves", content);
            SetGameField(panel, "_saveListElementPrefab", Widgets(Ui<SaveListElement>(prefabs, "SaveListElement")));
            return Widgets(panel);
        }

        /// <summary>
        /// The panel object also carries a SettingsUI component, and the setting widgets are added
        /// directly under it.
        /// </summary>
        private static MainMenuPanel BuildSettingsPanel(Transform parent)
        {
            var panel = Panel<MainMenuPanel>(parent, "_settingsPanel", typeof(SettingsUI));
            SettingsWidgets(panel.transform);
            return Widgets(panel);
        }

        /// <summary>A slider, toggle or dropdown for each of the settings, named after it (the main menu's and the pause menus' settings).</summary>
        private static void SettingsWidgets(Transform panel)
        {
            // Every value of the enum gets a widget, so a newly added value needs no change here.
            // Any value not listed in the switch becomes a slider.
            foreach (GameSettingsManager.Function2CallEnum setting in Enum.GetValues(typeof(GameSettingsManager.Function2CallEnum)))
            {
                Type type = setting switch
                {
                    GameSettingsManager.Function2CallEnum.Resolution or GameSettingsManager.Function2CallEnum.Language => typeof(SettingsButtonDropdown),
                    GameSettingsManager.Function2CallEnum.Fullscreen or GameSettingsManager.Function2CallEnum.Logging
                        or GameSettingsManager.Function2CallEnum.Autosave => typeof(SettingsButtonToggle),
                    _ => typeof(SettingsButtonSlider)
                };
                // The widget type is added to a new object named after the setting and then
                // fetched back by that type.
                Component widget = Ui<RectTransform>(panel, setting.ToString(), type).GetComponent(type);
                SetGameField(widget, "_functionToCall", setting);
                // Selectable widgets get an Image on their own object, assigned as their image.
                if (widget is Selectable toggle)
                {
                    toggle.image = toggle.gameObject.AddComponent<Image>();
                }
                Widgets(widget);
            }
        }

        /// <summary>
        /// A faded-out panel whose only content is a label with the given text key.
        /// </summary>
        private static MainMenuPanel HelpPanel(Transform parent, string name, string key)
        {
            var panel = Panel<MainMenuPanel>(parent, name);
            Label(panel.transform, key);
            return Widgets(panel);
        }

        /// <summary>A menu panel, faded out until it is shown.</summary>
        private static T Panel<T>(Transform parent, string name, params Type[] components) where T : MainMenuPanel
        {
            var panel = Ui<T>(parent, name, components);
            // The panel object must already carry a CanvasGroup at this point. Alpha 0 hides it,
            // and turning off blocksRaycasts keeps it from catching clicks meant for the widgets
            // beneath it.
            var group = panel.GetComponent<CanvasGroup>();
            group.alpha = 0f;
            group.blocksRaycasts = false;
            return panel;
        }

        /// <summary>A translated text on the object, as a button's or a panel's label.</summary>
        private static TranslationTextElementScript Label(Transform parent, string key, string name = "Label")
        {
            var label = Ui<TranslationTextElementScript>(parent, name);
            // The key is set after the element is created. The name defaults to Label, and callers
            // pass a name only when a field refers to the object.
            label.ConfigElementKey = key;
            return label;
        }
    }
}
