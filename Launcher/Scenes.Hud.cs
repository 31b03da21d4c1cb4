/*
 * Builds the HUD of the game and editor scenes in code, under a "HUD" canvas. It also builds an
 * inactive "HudPrefabs" holder whose children are templates that screens copy. Each part is made
 * with Ui under its parent and placed with At or sized with Sized. The parts' private fields are
 * then set by name with SetGameField to the new parts or to scene objects located through Find, so
 * those scene objects must exist before either build runs. BuildHud and BuildEditorHud share
 * BuildToolsHud. Both end by putting every object under the canvas and the holder on the UI layer.
 */
using System;
using System.Linq;
using Taldatec.CoAdapt;
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.MapEditor;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.Simulator;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.CoAdapt.UI;
using Taldatec.CoAdapt.UI.MainMenu;
using Taldatec.CoAdapt.UI.UITooltip;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ContextMenu = Taldatec.CoAdapt.UI.ContextMenu;
using Generator = Taldatec.CoAdapt.MapGenerator.MapGenerator;
using Logger = Taldatec.CoAdapt.Logger.Logger;
using Object = UnityEngine.Object;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// The screens of the game scenes, on the UI layer. "SampleScene 1": the tools' bar and the building groups, the
    /// tools' tooltips, the context menu, the cut menu, time and money, the indicators, the popups, the pause menu,
    /// the summary and the game's log. "Editor": the tools' part of it, the map's saving, the generation panel and the
    /// map's preview. The copies the screens make (element buttons, context menus, popups, summary rows) wait under an
    /// inactive holder.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// Unity's built-in UI layer index.
        /// </summary>
        private const int UI_LAYER = 5;

        /// <summary>
        /// FindObjectOfType with true also returns inactive objects; it returns null when no object
        /// of the type exists.
        /// </summary>
        private static T Find<T>() where T : Object => Object.FindObjectOfType<T>(true);

        /// <summary>
        /// With tutorial set, the tutorial HUD replaces the logger, the summary and the pause menu.
        /// </summary>
        private static void BuildHud(DataAssets data, bool tutorial = false)
        {
            Transform canvas = Canvas("HUD");
            // Children of an inactive holder are inactive in the hierarchy, so the templates
            // neither show nor run, and Device.Find, which skips inactive objects, cannot reach
            // them.
            Transform prefabs = new GameObject("HudPrefabs").transform;
            prefabs.gameObject.SetActive(false);
            BuildingGroupSelector groups = BuildToolsHud(canvas, prefabs, data);

            // No generator is passed in the game scene; only the editor's panel gets the map
            // generator.
            var loading = BuildGeneratingWorldPanel(canvas, null);

            // At sets the local position relative to the canvas, here x 600, y 500.
            var money = At(Ui<TimeAndMoneyPanel>(canvas, "TimeAndMoney", typeof(TweenAlphaAfterTime)), 600f, 500f);
            SetGameField(money, "_storyModeController", Find<StoryModeController>());
            SetGameField(money, "_timer", Find<GameTimer>());
            SetGameField(money, "_generalData", Find<GeneralData>());
            SetGameField(money, "_areaInitializer", Find<AreaInitializer>());
            Widgets(money);
            Widgets(money.GetComponent<TweenAlphaAfterTime>());

            BuildParameters(canvas, groups);

            // One popup displayer is shared below by the story popups and the money popups.
            var popups = At(Ui<LogPopupsDisplayer>(canvas, "LogPopups"), -700f, 300f);
            var popup = Ui<LogPopup>(prefabs, "LogPopup", typeof(CanvasGroup));
            SetGameField(popup, "_rectTransform", popup.transform);
            SetGameField(popups, "_prefab", Widgets(popup));
            SetGameField(popups, "_debug", false);
            // The popups' parent area is 400 wide and 800 tall.
            SetGameField(popups, "_popupsParent", Sized(Ui<RectTransform>(popups.transform, "_popupsParent"), 400f, 800f));
            Widgets(popups);
            var story = Ui<StoryPopups>(canvas, "StoryPopups");
            SetGameField(story, "_storyModeController", Find<StoryModeController>());
            SetGameField(story, "_popupsDisplayer", popups);
            var debts = Ui<MoneyPopups>(canvas, "MoneyPopups");
            SetGameField(debts, "_generalData", Find<GeneralData>());
            SetGameField(debts, "_logPopupsDisplayer", popups);

            if (tutorial)
            {
                BuildTutorialHud(canvas);
            }
            else
            {
                Logger logger = BuildLogger();
                SummaryPanel summary = BuildSummary(canvas, prefabs, logger);
                BuildPause(canvas, summary, logger);
            }
            // Made before the other parts, the loading panel is moved to the last sibling so it is
            // drawn over everything built after it.
            loading.transform.SetAsLastSibling();
            ClickSounds(canvas, prefabs);
            // The holder is passed too, so templates and the copies made from them are also on the
            // UI layer.
            OnUiLayer(canvas, prefabs);
        }

        /// <summary>
        /// The editor keeps the tools' part but has no time and money panel, indicators, popups or
        /// pause menu; the editor controller handles saving the map instead.
        /// </summary>
        private static void BuildEditorHud(DataAssets data)
        {
            Transform canvas = Canvas("HUD");
            Transform prefabs = new GameObject("HudPrefabs").transform;
            prefabs.gameObject.SetActive(false);
            BuildToolsHud(canvas, prefabs, data);

            // Placed at x 800, y 480.
            var editor = At(Ui<EditorController>(canvas, "EditorController"), 800f, 480f);
            SetGameField(editor, "_saver", Find<GameSaver>());
            var nameSave = Ui<RectTransform>(editor.transform, "_nameSave");
            SetGameField(editor, "_nameSave", nameSave);
            SetGameField(editor, "_nameInputField", Ui<TMP_InputField>(nameSave, "_nameInputField"));
            var save = Ui<Button>(nameSave, "_saveAndExitButton", typeof(TextColorOnInteractableButton));
            SetGameField(editor, "_saveAndExitButton", save);
            Label(save.transform, "UI.mapEditor.SaveAndExit");
            // The text is the first TextMeshProUGUI under the button after Label has run on it, so
            // this line must follow the Label call.
            SetGameField(save.GetComponent<TextColorOnInteractableButton>(), "_text", save.GetComponentInChildren<TextMeshProUGUI>());
            SetGameField(editor, "_cancelSavingButton", Ui<Button>(nameSave, "_cancelSavingButton"));
            Label(Widgets(editor).transform.Find("_endEditingButton"), "UI.mapEditor.FinishEditing");

            var preview = At(Ui<EditorMapPreview>(canvas, "MapPreview"), 700f, -450f);
            var cutter = Ui<EditorMapCutter>(preview.transform, "Cutter");
            // The source is a 1080×1080 render texture with no depth buffer.
            SetGameField(cutter, "_source", new RenderTexture(1080, 1080, 0) { name = "MapPreview" });
            SetGameField(cutter, "_destination", Ui<RawImage>(cutter.transform, "_destination"));
            SetGameField(preview, "_cutter", cutter);
            // Nine tiles named Tile0 to Tile8, so array index i is the object "Tile" + i.
            SetGameField(preview, "_mapImages", Enumerable.Range(0, 9).Select(i => Ui<RawImage>(preview.transform, "Tile" + i)).ToArray());

            BuildGeneratingWorldPanel(canvas, Find<Generator>());
            ClickSounds(canvas, prefabs);
            OnUiLayer(canvas, prefabs);
        }

        /// <summary>What both scenes show of the tools: their bar, the building groups, their tooltips, the context menu and the cut menu.</summary>
        private static BuildingGroupSelector BuildToolsHud(Transform canvas, Transform prefabs, DataAssets data)
        {
            var toolSelector = Find<ToolSelector>();
            // The cursor gets a blank 32×32 texture.
            Ui<CursorSizeFixer>(canvas, "Cursor").cursorTex = new Texture2D(32, 32);
            var tooltip = Ui<UITooltip>(canvas, "UITooltip");
            TooltipParts(tooltip, canvas);

            // The groups carry a CanvasGroup and HideWhenToolActive, which is wired further down.
            var groups = At(Ui<BuildingGroupSelector>(canvas, "BuildingGroups", typeof(CanvasGroup), typeof(HideWhenToolActive)), 0f, -440f);
            SetGameField(groups, "_generalData", Find<GeneralData>());
            SetGameField(groups, "_toolSelector", toolSelector);
            groups.categories = data.BuildingCategories;
            // Six category buttons 100 apart from x = −250: −250, −150, −50, 50, 150, 250.
            SetGameField(groups, "_categoryButtons", Enumerable.Range(0, 6).Select(i => At(Ui<Button>(groups.transform, "Category" + i), -250f + 100f * i, 0f)).ToArray());
            var subcategories = At(Ui<RectTransform>(groups.transform, "_subcategoryGroup"), 0f, 60f);
            // Four subcategory buttons from x = −150: −150, −50, 50, 150, each with its own
            // tooltip trigger.
            Button[] subcategoryButtons = Enumerable.Range(0, 4)
                .Select(i => At(Ui<Button>(subcategories, "Subcategory" + i, typeof(UITooltipTriggerSimple)), -150f + 100f * i, 0f)).ToArray();
            SetGameField(groups, "_subcategories", subcategoryButtons);
            // Taken from the same buttons in the same order, so tooltip i belongs to subcategory
            // button i.
            SetGameField(groups, "_subcategoriesTooltipElements", subcategoryButtons.Select(b => b.GetComponent<UITooltipTriggerSimple>()).ToArray());
            SetGameField(groups, "_subcategoryGroup", subcategories.gameObject);
            var list = At(Ui<RectTransform>(groups.transform, "_listGroup"), 0f, 140f);
            SetGameField(groups, "_listGroup", list.gameObject);
            SetGameField(groups, "_listParent", Ui<RectTransform>(list, "_listParent"));
            // The template for the list's element buttons, kept under the inactive holder.
            var element = Ui<ElementButton>(prefabs, "ElementButton", typeof(UITooltipTriggerBuild));
            SetGameField(element, "_uiTooltipTrigger", element.GetComponent<UITooltipTriggerBuild>());
            SetGameField(groups, "_elementPrefab", Widgets(element));
            // Subcategories and the list start inactive, so Device.Find cannot reach their buttons
            // until something activates them.
            subcategories.gameObject.SetActive(false);
            list.gameObject.SetActive(false);
            Widgets(groups);
            // The building groups make way for the cut menu.
            var hide = groups.GetComponent<HideWhenToolActive>();
            // HideWhenToolActive is bound to the cutting tool.
            SetGameField(hide, "_tool", Find<CutingTool>());
            SetGameField(hide, "_toolSelector", toolSelector);
            Widgets(hide);

            var tools = At(Ui<ToolSelectorUI>(canvas, "Tools"), -850f, 480f);
            SetGameField(tools, "_buildingGroupSelector", groups);
            SetGameField(tools, "_toolSelector", toolSelector);
            SetGameField(tools, "_cameraController", Find<CameraController>());
            // The selected tool's button is grey and the others white.
            SetGameField(tools, "_selectedToolColor", Color.grey);
            SetGameField(tools, "_notSelectedColor", Color.white);
            // Each field name is also the button object's name, so a button is found on the screen
            // by the same name as its field.
            foreach (string button in new[] { "_selectionToolButton", "_removingToolButton", "_cameraViewButton" })
            {
                var icon = Ui<Button>(tools.transform, button, typeof(IconColorOnInteractableButton)).GetComponent<IconColorOnInteractableButton>();
                SetGameField(tools, button, Widgets(icon).GetComponent<Button>());
            }
            // The merging tool has no field of the bar's: its button merges every touching area of one kind.
            var merge = Ui<Button>(tools.transform, "MergeButton", typeof(IconColorOnInteractableButton));
            Label(Widgets(merge.GetComponent<IconColorOnInteractableButton>()).transform, "UI.tools.Merge");
            // Clicking the merge button calls MergeAllAreas on the tool selector directly.
            merge.onClick.AddListener(toolSelector.MergeAllAreas);
            var compass = Ui<Compass>(tools.transform, "Compass");
            SetGameField(compass, "_cameraController", Find<CameraController>());
            Widgets(compass);
            Widgets(tools);
            // The "_toolName" child must exist once Widgets has run on the bar; its own
            // TextMeshProUGUI is the text the background follows.
            var toolName = tools.transform.Find("_toolName").gameObject.AddComponent<FlexibleTextWidthBackground>();
            SetGameField(toolName, "_tmp", toolName.GetComponent<TextMeshProUGUI>());

            // Each tooltip is bound to the first tool of its type found in the scene.
            ToolTooltip<BuildPointTooltip, PointBuildingTool>(canvas, toolSelector);
            ToolTooltip<BuildLineTooltip, LineBuildingTool>(canvas, toolSelector);
            ToolTooltip<BuildGridTooltip, GridBuildingTool>(canvas, toolSelector);
            ToolTooltip<BuildFillTooltip, FillAreaTool>(canvas, toolSelector);
            ToolTooltip<BuildUpgradeTooltip, BuildingUpgradeTool>(canvas, toolSelector);
            ToolTooltip<CutTooltip, CutingTool>(canvas, toolSelector);
            Widgets(ToolTooltip<DemolishTooltip, DemolishTool>(canvas, toolSelector));

            // The spawner is sized to the whole screen.
            var spawner = Sized(Ui<ContextMenuSpawner>(canvas, "ContextMenus"), Screen.width, Screen.height);
            // The spawner gets the template's GameObject, not the ContextMenu component.
            SetGameField(spawner, "_contextMenuPrefab", ContextMenuPrefab(prefabs).gameObject);
            SetGameField(spawner, "_selectionTool", Find<SelectionTool>());
            SetGameField(spawner, "_toolSelector", toolSelector);

            var cut = Ui<CutMenu>(canvas, "CutMenu");
            SetGameField(cut, "_cuttingTool", Find<CutingTool>());
            SetGameField(cut, "_cutIndicator", Find<CutIndicator>());
            // The cut and cancel buttons live inside the confirmation popup.
            var confirmation = Ui<RectTransform>(cut.transform, "_confirmationPopup");
            SetGameField(cut, "_confirmationPopup", confirmation);
            SetGameField(cut, "_cutButton", Ui<Button>(confirmation, "_cutButton"));
            SetGameField(cut, "_confirmationCancelButton", Ui<Button>(confirmation, "_confirmationCancelButton"));
            Widgets(cut);

            Widgets(Ui<MouseIcon>(canvas, "MouseIcon"));
            return groups;
        }

        /// <summary>
        /// The tooltip object is named after its type, so a screen shows, for example,
        /// "BuildLineTooltip".
        /// </summary>
        private static TTooltip ToolTooltip<TTooltip, TTool>(Transform canvas, ToolSelector toolSelector) where TTooltip : ToolToolTip where TTool : EditorTool
        {
            var tooltip = Ui<TTooltip>(canvas, typeof(TTooltip).Name);
            SetGameField(tooltip, "_tool", Find<TTool>());
            SetGameField(tooltip, "_toolSelector", toolSelector);
            TooltipParts(tooltip, canvas);
            return tooltip;
        }

        /// <summary>A tooltip's text in its box, in the part it shows and hides.</summary>
        private static void TooltipParts(Component tooltip, Transform canvas)
        {
            var visuals = Ui<RectTransform>(tooltip.transform, "Visuals");
            var container = Ui<RectTransform>(visuals, "Container");
            SetGameField(tooltip, "_visualsRectTransform", visuals);
            SetGameField(tooltip, "_containerRectTransform", container);
            SetGameField(tooltip, "_tooltipText", Ui<TextMeshProUGUI>(container, "Text"));
            SetGameField(tooltip, "_canvas", canvas);
            // The tooltip's visible part starts inactive.
            visuals.gameObject.SetActive(false);
        }

        /// <summary>The menu of a selected element: its name, costs, tools (remove, cut), details and the building's upgrades.</summary>
        private static ContextMenu ContextMenuPrefab(Transform prefabs)
        {
            var menu = Ui<ContextMenu>(prefabs, "ContextMenu");
            var panel = Ui<RectTransform>(menu.transform, "Panel");
            // The spawn area is 400 narrower and 300 shorter than the screen; on a 1920×1080
            // screen it is 1520×780.
            SetGameField(menu, "_spawnArea", Sized(Ui<RectTransform>(menu.transform, "SpawnArea"), Screen.width - 400f, Screen.height - 300f));
            // Makes a part and sets the menu's field of the same name: RectTransform parts are
            // stored as their GameObject, any other part as the component itself.
            T Part<T>(Transform parent, string field, params Type[] components) where T : Component
            {
                var part = Ui<T>(parent, field, components);
                SetGameField(menu, field, part is RectTransform ? part.gameObject : part);
                return part;
            }
            Part<TranslationTextElementScript>(panel, "_elementName");
            Part<TextMeshProUGUI>(panel, "_costText");
            Part<TextMeshProUGUI>(Ui<RectTransform>(panel, "Energy"), "_energyText");
            var tools = Part<RectTransform>(panel, "_toolsContainer");
            SetGameField(menu, "_removeTooltip", Part<Button>(tools, "_removeButton", typeof(UITooltipTriggerRemove)).GetComponent<UITooltipTriggerRemove>());
            Part<Button>(tools, "_cutButton");
            var upgrades = Part<RectTransform>(panel, "_upgradesContainer");
            Label(Part<RectTransform>(upgrades, "_addonsEmpty"), "UI.contexMenu.ModEmpty");
            // Three upgrade slots, Upgrade0 to Upgrade2, each holding its image, name, tooltip,
            // remove button and construction-time slider.
            SetGameField(menu, "upgradeSlots", Enumerable.Range(0, 3).Select(i =>
            {
                var slot = Ui<UITooltipTriggerUpgrade>(upgrades, "Upgrade" + i);
                return new ContextMenu.UpgradeSlot
                {
                    _upgradeObject = slot.gameObject,
                    _upgradeImage = Ui<Image>(slot.transform, "_upgradeImage"),
                    _upgradeNameText = Ui<TranslationTextElementScript>(slot.transform, "_upgradeNameText"),
                    _tooltip = slot,
                    _removeButton = Ui<Button>(slot.transform, "_removeButton"),
                    ConstructionTime = Ui<Slider>(slot.transform, "ConstructionTime")
                };
            }).ToArray());
            Label(Part<Button>(panel, "_detailsButton").transform, "UI.contexMenu.Details");
            var details = Part<RectTransform>(panel, "_detailsContainer");
            Part<TranslationTextElementScript>(details, "_detailsElementName");
            Part<TranslationTextElementScript>(details, "_description");
            Part<TranslationTextElementScript>(details, "_parameters");
            Part<Button>(details, "_closeDetailsButton");
            Part<Button>(panel, "_closeButton");
            return Widgets(menu);
        }

        /// <summary>The eight indicators, each a slider around its starting value, and the temperature map.</summary>
        private static void BuildParameters(Transform canvas, BuildingGroupSelector groups)
        {
            // Placed at x 800, y 0.
            var parameters = At(Ui<ParametersPanel>(canvas, "Parameters"), 800f, 0f);
            SetGameField(parameters, "_simulationData", Find<SimulationData>());
            SetGameField(parameters, "_buildingGroupSelector", groups);
            SetGameField(parameters, "_demolishTool", Find<DemolishTool>());
            SetGameField(parameters, "_toolSelector", Find<ToolSelector>());
            (string field, string key)[] sliders =
            {
                ("_temperatureSlider", "temperature"), ("_oxygenSlider", "oxygen"), ("_carbonDioxideSlider", "co2"), ("_powerIntakeSlider", "energy"),
                ("_waterInterceptionSlider", "water"), ("_biologicalDiversitySlider", "diversity"), ("_socialBenefitsSlider", "socialBenefits"),
                ("_maintanceCostsSlider", "cost")
            };
            // Eight sliders stacked 80 apart from y = 350: 350, 270, 190, 110, 30, −50, −130,
            // −210.
            for (int i = 0; i < sliders.Length; i++)
            {
                // The "socialBenefits" entry uses SocialBenefitsSlider, which the cast below
                // requires to be a ParameterSlider.
                Type type = sliders[i].key == "socialBenefits" ? typeof(SocialBenefitsSlider) : typeof(ParameterSlider);
                var slider = (ParameterSlider)Ui<RectTransform>(parameters.transform, sliders[i].field, type, typeof(UITooltipTriggerParameterSlider)).GetComponent(type);
                At(slider, 0f, 350f - 80f * i);
                SetGameField(slider, "_configKey", sliders[i].key);
                SetGameField(slider.GetComponent<UITooltipTriggerParameterSlider>(), "_parameterSlider", slider);
                var info = Ui<CanvasGroup>(slider.transform, "AdditionalInfo");
                // At alpha 0, Device's screen print shows the extra info as hidden, and Usable
                // refuses anything under it.
                info.alpha = 0f;
                SetGameField(slider, "_additionalInfoValueGroup", info);
                SetGameField(slider, "_additionalInfoArrow", Ui<RectTransform>(info.transform, "_additionalInfoArrow"));
                SetGameField(slider, "_additionalInfoValue", Ui<TextMeshProUGUI>(info.transform, "_additionalInfoValue"));
                if (slider is SocialBenefitsSlider social)
                {
                    // Six emoji sprite slots, all null, matching the six value colours below.
                    SetGameField(social, "_emojiValues", new Sprite[6]);
                    // Five categories, each an emoji and a text, named Emoji0–4 and Category0–4.
                    SetGameField(social, "_categoryEmoji", Enumerable.Range(0, 5).Select(c => Ui<Image>(info.transform, "Emoji" + c)).ToArray());
                    SetGameField(social, "_categoryTMP", Enumerable.Range(0, 5).Select(c => Ui<TextMeshProUGUI>(info.transform, "Category" + c)).ToArray());
                    // Six colours from worst to best: red, red, orange, yellow, yellow-green,
                    // green.
                    SetGameField(social, "_valueColors", new[] { Color.red, Color.red, new Color(1f, 0.5f, 0f), new Color(1f, 1f, 0f), new Color(0.5f, 1f, 0f), Color.green });
                }
                Widgets(slider);
                // Every Slider under the indicator gets its own child "Handle" as its handle.
                slider.GetComponentsInChildren<Slider>().ToList().ForEach(s => s.handleRect = Ui<RectTransform>(s.transform, "Handle"));
                slider.transform.Find("_changeIcon").gameObject.SetActive(false);
                SetGameField(parameters, sliders[i].field, slider);
            }
            Widgets(parameters);
            // Inactive, the hide button is absent from the screen print and cannot be clicked
            // through Device.
            parameters.transform.Find("_hideButton").gameObject.SetActive(false);
        }

        /// <summary>The pause menu, opened by the pause button: continue, save, settings, help and the main menu.</summary>
        private static void BuildPause(Transform canvas, SummaryPanel summary, Logger logger)
        {
            var pause = Ui<PausePanel>(canvas, "PausePanel");
            var pauseButton = At(Ui<Button>(canvas, "PauseButton"), 900f, 500f);
            // The pause button opens the menu through EnablePause.
            pauseButton.onClick.AddListener(pause.EnablePause);
            // As the first sibling, the button is drawn beneath the canvas's later children.
            pauseButton.transform.SetSiblingIndex(0);
            SetGameField(pause, "_summaryPanel", summary);
            SetGameField(pause, "_logger", logger);
            SetGameField(pause, "_saver", Find<GameSaver>());
            SetGameField(pause, "_storyModeController", Find<StoryModeController>());
            PauseSettings(pause);
            var help = Ui<RectTransform>(pause.transform, "_helpPanel");
            SetGameField(pause, "_helpPanel", help.gameObject);
            SetGameField(pause, "_helpBackButton", Ui<Button>(help, "_helpBackButton"));
            Label(help, "UI.pause.HelpText");
            var helpMobile = Ui<RectTransform>(pause.transform, "_helpPanelMobile");
            SetGameField(pause, "_helpPanelMobile", helpMobile.gameObject);
            SetGameField(pause, "_helpBackButtonMobile", Ui<Button>(helpMobile, "_helpBackButtonMobile"));
            var sure = Ui<RectTransform>(pause.transform, "_areYouSurePopup");
            SetGameField(pause, "_areYouSurePopup", sure.gameObject);
            SetGameField(pause, "_yesButton", Ui<Button>(sure, "_yesButton"));
            Label(sure, "UI.pause.AreYouSureToExit");
            // The exit confirmation starts inactive.
            sure.gameObject.SetActive(false);
            Widgets(pause);
        }

        /// <summary>A pause menu's settings panel: the main menu's settings, and the way back.</summary>
        private static void PauseSettings(Component pause)
        {
            var settings = Ui<SettingsUI>(pause.transform, "_settingsPanel");
            SetGameField(pause, "_settingsPanel", settings.gameObject);
            SetGameField(pause, "_settingsBackButton", Ui<Button>(settings.transform, "_settingsBackButton"));
            // The settings panel gets the same controls as the main menu's settings.
            SettingsWidgets(settings.transform);
        }

        /// <summary>The end of a game: start, end and change of each indicator and the temperature maps, and how the log was sent.</summary>
        private static SummaryPanel BuildSummary(Transform canvas, Transform prefabs, Logger logger)
        {
            // At alpha 0 with raycasts off, the summary counts as hidden to Device, and its
            // buttons cannot be used until it is shown.
            var summary = Ui<SummaryPanel>(canvas, "SummaryPanel", typeof(CanvasGroup));
            summary.GetComponent<CanvasGroup>().alpha = 0f;
            summary.GetComponent<CanvasGroup>().blocksRaycasts = false;
            SetGameField(summary, "_table", Ui<RectTransform>(summary.transform, "Table"));
            var status = Ui<TranslationTextElementScript>(summary.transform, "_logsSendingStatus");
            SetGameField(summary, "_logsSendingStatus", status);
            SetGameField(summary, "_logsSendingStatusText", status.GetComponent<TextMeshProUGUI>());
            SetGameField(summary, "_logger", logger);
            SetGameField(summary, "_storyModeController", Find<StoryModeController>());

            var row = Ui<SummaryRow>(prefabs, "SummaryRow");
            // Rows alternate between white and light grey backgrounds; improved values show green
            // and worsened ones red.
            SetGameField(row, "_oddBackground", Color.white);
            SetGameField(row, "_evenBackground", new Color(0.9f, 0.9f, 0.9f));
            SetGameField(row, "_improvedColor", Color.green);
            SetGameField(row, "_notImprovedColor", Color.red);
            SetGameField(summary, "_rowPrefab", Widgets(row));
            var imageRow = Ui<SummaryImageRow>(prefabs, "SummaryImageRow");
            SetGameField(imageRow, "_oddBackground", Color.white);
            SetGameField(imageRow, "_evenBackground", new Color(0.9f, 0.9f, 0.9f));
            // The difference heatmap runs from blue at 0 through white at 0.5 to red at 1, fully
            // opaque; a value of 0.25 lies halfway between blue and white.
            var difference = new Gradient();
            difference.SetKeys(
                new[] { new GradientColorKey(new Color(0f, 0f, 1f), 0f), new GradientColorKey(Color.white, 0.5f), new GradientColorKey(Color.red, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            SetGameField(imageRow, "_differenceHeatmapGradient", difference);
            SetGameField(summary, "_imageRowPrefab", Widgets(imageRow));
            Widgets(summary);
            Label(summary.transform.Find("_continueButton"), "common.Continue");
            return summary;
        }

        /// <summary>The game's log, with the camera that takes the pictures of the map from above.</summary>
        private static Logger BuildLogger()
        {
            var cameraObject = new GameObject("LogScreenshotCamera", typeof(Camera), typeof(LogScreenshotCamera));
            cameraObject.GetComponent<Camera>().orthographic = true;
            // Orthographic and rotated 90° about x, so the camera looks straight down onto the
            // map.
            cameraObject.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            SetGameField(cameraObject.GetComponent<LogScreenshotCamera>(), "_mapData", Find<MapData>());
            SetGameField(cameraObject.GetComponent<LogScreenshotCamera>(), "_camera", cameraObject.GetComponent<Camera>());

            var logger = new GameObject("Logger").AddComponent<Logger>();
            SetGameField(logger, "_simulationData", Find<SimulationData>());
            SetGameField(logger, "_mapData", Find<MapData>());
            SetGameField(logger, "_areaInitializer", Find<AreaInitializer>());
            SetGameField(logger, "_storyModeController", Find<StoryModeController>());
            SetGameField(logger, "_screenshotCamera", cameraObject.GetComponent<LogScreenshotCamera>());
            // The log server's address comes from Services under the key "logs".
            SetGameField(logger, "_logServerUrl", Services.Get("logs"));
            return logger;
        }

        /// <summary>The panel over the map until it is ready: generating (editor), initializing, or the failure with the way back.</summary>
        private static GeneratingWorldPanel BuildGeneratingWorldPanel(Transform canvas, Generator generator)
        {
            // The panel covers the whole screen.
            var panel = Sized(Ui<GeneratingWorldPanel>(canvas, "GeneratingWorldPanel"), Screen.width, Screen.height);
            SetGameField(panel, "_areaInitializer", Find<AreaInitializer>());
            SetGameField(panel, "_mapGenerator", generator);
            // Each of the two gears is an Image with a Spinner.
            foreach (string gear in new[] { "_gear1", "_gear2" })
            {
                SetGameField(panel, gear, Ui<Image>(panel.transform, gear, typeof(Spinner)));
            }
            Widgets(panel);
            // The failure image starts inactive.
            panel.transform.Find("_failedImage").gameObject.SetActive(false);
            return panel;
        }

        #region Helpers

        /// <summary>
        /// Sets the local position with z = 0 and returns the same component, so calls can be
        /// chained.
        /// </summary>
        private static T At<T>(T component, float x, float y) where T : Component
        {
            component.transform.localPosition = new Vector3(x, y, 0f);
            return component;
        }

        /// <summary>
        /// The cast requires the component's transform to be a RectTransform; on a plain Transform
        /// it throws InvalidCastException.
        /// </summary>
        private static T Sized<T>(T component, float width, float height) where T : Component
        {
            ((RectTransform)component.transform).sizeDelta = new Vector2(width, height);
            return component;
        }

        /// <summary>
        /// The true argument includes inactive children, so templates under the inactive holder are
        /// moved to the UI layer as well.
        /// </summary>
        private static void OnUiLayer(params Transform[] roots)
        {
            foreach (Transform t in roots.SelectMany(root => root.GetComponentsInChildren<Transform>(true)))
            {
                t.gameObject.layer = UI_LAYER;
            }
        }

        #endregion
    }
}
