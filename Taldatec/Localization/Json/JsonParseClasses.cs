/*
 * Defines a tree of plain data classes that holds the program's user-facing text, with
 * LocalizationConfig as the root and branches for the interface, shared words and game content.
 * Every leaf is a TranslatedText that carries one pl string and one en string. To find a piece of
 * text, code walks from the root through the nested fields to a leaf and then reads one of its two
 * strings. None of the classes has methods, constructors or field initializers, so every field
 * starts as null until something assigns it or deserializes into it. Most classes are marked
 * Serializable and expose public fields, which is the shape that serializers working by field name
 * need in order to fill them.
 */
using System;

namespace Taldatec.Localization.Json
{
    /// <summary>
    /// Root of the tree. Lang is itself a TranslatedText, so it holds one value per language rather
    /// than a chosen language. UI, common and game lead to the interface, shared and game sections.
    /// </summary>
    [Serializable]
    public class LocalizationConfig
    {
        public TranslatedText Lang;
        public UserInterface UI;
        public Common common;
        public Game game;
    }
    #region Sizes
    #region UIElements

    /// <summary>
    /// Text for screens, panels and tools. Each panel-specific class hangs off one field here,
    /// while the loose TranslatedText fields at the end cover loading, generation and the two
    /// change labels. LoadingTips is an array, so it can hold any number of tips, including none.
    /// </summary>
    [Serializable]
    public class UserInterface
    {
        public Tools tools;
        public ContextMenu contexMenu;
        public PausePanel pause;
        public SummaryPanel summary;
        public ToolTooltip toolTooltip;
        public InGameWorkshop workshop;
        public MainMenu mainMenu;
        public Tutorial tutorial;
        public Popups popups;
        public Settings settings;
        public MapEditor mapEditor;
        public TranslatedText[] LoadingTips;
        public TranslatedText LoadingGame;
        public TranslatedText GeneratingWorld;
        public TranslatedText InitWorld;
        public TranslatedText GenerationFailed;
        public TranslatedText PositiveChange;
        public TranslatedText NegativeChange;
        
    }
    /// <summary>
    /// Tool labels plus the build palette. BuildingGroups nests once more through SubBuildingGroup,
    /// which gives a two-level list of categories. Neither class carries an identifier, so an entry
    /// can be matched to a category only by its position in the array.
    /// </summary>
    [Serializable]
    public class Tools
    {
        public TranslatedText Select;
        public TranslatedText Build;
        public TranslatedText Remove;
        public TranslatedText TopDownCamera;
        public TranslatedText SwitchCameraPerspective;
        public TranslatedText Cut;
        public TranslatedText Merge;
        public BuildingGroup[] BuildingGroups;
    }
    [Serializable]
    public class ContextMenu
    {
        public TranslatedText ModEmpty;
        public TranslatedText Details;
    }
    /// <summary>
    /// Labels for the tooltip shown with a tool. The reasons an action is refused are kept apart in
    /// ActionBlockReasons, one level deeper.
    /// </summary>
    [Serializable]
    public class ToolTooltip
    {
        public TranslatedText Area;
        public TranslatedText Dimensions;
        public TranslatedText TileArea;
        public TranslatedText Length;
        public TranslatedText BuildCost;
        public TranslatedText RemoveCost;
        public ActionBlockReasons actionBlockedReasons;
    }
    /// <summary>
    /// HelpText and HelpTextMobile are separate entries. A platform-specific wording is therefore a
    /// separate field, not a third string inside TranslatedText.
    /// </summary>
    [Serializable]
    public class PausePanel
    {
        public TranslatedText Pause;
        public TranslatedText SaveInstruction;

        public TranslatedText Help;
        public TranslatedText HelpText;
        public TranslatedText HelpTextMobile;
        public TranslatedText ReturnToMenu;
        public TranslatedText AreYouSureToExit;
    }
    [Serializable]
    public class SummaryPanel
    {
        public TranslatedText EndText;
        public TranslatedText Summary;
        public TranslatedText TemperatureMap;
        public TranslatedText LogsSentToServer;
        public TranslatedText SendingLogsFailed;
        public TranslatedText SendingLogs;
        public TranslatedText NotSendingLogs;
    }
    [Serializable]
    public class InGameWorkshop
    {
        public TranslatedText Workshop;
        public TranslatedText WaitingMessage;
        public TranslatedText PausedMessage;
        public TranslatedText FinishedMessage;
    }
    /// <summary>
    /// Nests the four main-menu sections: new game, load game, workshop, and the table headings
    /// those panels share. The loose fields are menu-level text.
    /// </summary>
    [Serializable]
    public class MainMenu
    {
        public NewGamePanel newGamePanel;
        public LoadGamePanel loadGamePanel;
        public WorkshopPanel workshopPanel;
        public TableColumns tableColumns;
        public TranslatedText GameSubtitle1;
        public TranslatedText GameSubtitle2;
        public TranslatedText TutorialText;
        public TranslatedText DontShowAgain;
    }
    /// <summary>
    /// One field per tutorial step. Several steps have a Mobile twin, following the same split as
    /// the pause panel's help text. CameraTask and CameraTaskMobile are arrays, so those steps can
    /// span several messages. freeRoam and storyMode hold the texts for the other two tutorial
    /// tracks.
    /// </summary>
    [Serializable]
    public class Tutorial
    {
        public TranslatedText Welcome;
        public TranslatedText ExplainArea;
        public TranslatedText[] CameraTask;
        public TranslatedText[] CameraTaskMobile;
        public TranslatedText ToolsIntroduction;
        public TranslatedText ToolsPanelExplained;
        public TranslatedText BuildPanelExplained;
        public TranslatedText BuildTree;
        public TranslatedText BuildTreeMobile;
        public TranslatedText StopBuilding;
        public TranslatedText SubcategoriesExplained;
        public TranslatedText BuildHedgerow;
        public TranslatedText BuildHedgerowMobile;
        public TranslatedText LawnSubcategory;
        public TranslatedText BuildFlowers;
        public TranslatedText BuildLawn;
        public TranslatedText BuildingCategory;
        public TranslatedText BuildWhiteWalls;
        public TranslatedText StartDemolish;
        public TranslatedText DemolishFlowers;
        public TranslatedText StopDemolish;
        public TranslatedText OpenContextMenu;
        public TranslatedText ContextMenuDescription;
        public TranslatedText OpenBuildingContext;
        public TranslatedText BuildingContextExplained;
        public TranslatedText OpenLawnContext;
        public TranslatedText CutLawn;
        public TranslatedText InspectCutLawn;
        public TranslatedText FinishInspectingCutLawn;
        public TranslatedText ParametersIntroduction;
        public TranslatedText ExplainParameters;
        public TranslatedText ExplainParameters2;
        public TranslatedText ExplainAdditionalInfo;
        public TranslatedText FinishTutorial;
        public FreeRoam freeRoam;
        public StoryMode storyMode;
    }
    /// <summary>
    /// StartScenario and ScenarioTips are arrays with no keys, so which scenario or moment a
    /// message belongs to can rest only on its index. The single fields are one-off event messages.
    /// </summary>
    [Serializable]
    public class Popups
    {
        public TranslatedText[] StartScenario;
        public TranslatedText Debt;
        public TranslatedText CriticalTemperature;
        public TranslatedText WindDamage;
        public TranslatedText WindSuccess;
        public TranslatedText EndOfHeatwave;
        public TranslatedText EndOfRain;
        public TranslatedText Flooded;
        public TranslatedText NotFlooded;
        public TranslatedText TaxApplied; 
        public TranslatedText[] ScenarioTips;
    }
    [Serializable]
    public class FreeRoam
    {
        public TranslatedText Camera;
        public TranslatedText Tree;
        public TranslatedText Hedgerow;
        public TranslatedText Flowers;
        public TranslatedText Lawn;
    }
    [Serializable]
    public class StoryMode
    {
        public TranslatedText Introduction;
        public TranslatedText TimePanelExplained;
        public TranslatedText BuildingExplained;
    }
    /// <summary>
    /// Labels for setting up a new game. The map-area picker is split out into mapBoundariesChoice
    /// rather than kept as flat fields here.
    /// </summary>
    [Serializable]
    public class NewGamePanel
    {
        public TranslatedText NewGame;
        public TranslatedText PreparedMap;
        public TranslatedText NewMap;
        public TranslatedText Coordinates;
        public MapBoundariesChoice mapBoundariesChoice;
        public TranslatedText MapChoice;
        public TranslatedText NoUserMaps;
        public TranslatedText GameModeChoiceTitle;
        public TranslatedText StoryMode;
        public TranslatedText SandboxMode;
        public TranslatedText ScenarioChoiceTitle;
        public TranslatedText ScenarioLength;
        public TranslatedText GenerationDate;
    }
    /// <summary>
    /// Besides the search labels, this class holds two rejection messages for a chosen area:
    /// AreaNotInPoland and AreaTooLarge.
    /// </summary>
    [Serializable]
    public class MapBoundariesChoice
    {
        public TranslatedText Title;
        public TranslatedText NewArea;
        public TranslatedText SearchInstruction;
        public TranslatedText SearchPlaceholder;
        public TranslatedText Search;
        public TranslatedText NoResults;
        public TranslatedText AreaNotInPoland;
        public TranslatedText AreaTooLarge;
        public TranslatedText LatitudeMax; // Wsp. północne
        public TranslatedText LatitudeMin; // Wsp. południowe
        public TranslatedText LongitudeMax; // Wsp. wschodnie
        public TranslatedText LongitudeMin; // Wsp. zachodnie
    }
    [Serializable]
    public class LoadGamePanel
    {
        public TranslatedText LoadGame;
        public TranslatedText LoadGameTitle;
        public TranslatedText AreYouSureToDelete;
        public TranslatedText NoSaves;
        public TranslatedText LastPlayed;
        public TranslatedText MapName;
        public TranslatedText ScenarioName;
        public TranslatedText LoadGameButton;
    }
    /// <summary>
    /// Fields used by both workshop roles sit here, with client, host and host-control text in
    /// nested classes. LobbyName also appears in HostWorkshopPanel; the two are separate entries
    /// whose wording can differ.
    /// </summary>
    [Serializable]
    public class WorkshopPanel
    {
        public TranslatedText WorkshopMode;
        public TranslatedText Title;
        public TranslatedText Client;
        public TranslatedText Host;
        public TranslatedText IP;
        public TranslatedText Port;
        public TranslatedText Password;
        public TranslatedText MaxPlayers;
        public TranslatedText Lobby;
        public TranslatedText LobbyName;
        public TranslatedText Players;
        public TranslatedText EmptyLobby;
        public ClientWorkshopPanel clientWorkshopPanel;
        public HostWorkshopPanel hostWorkshopPanel;
        public HostControlPanel hostControlPanel;
    }
    /// <summary>
    /// Both this class and LobbyJoinPopups have a ConnectionFailed field. They are distinct fields,
    /// so changing the text of one leaves the other untouched.
    /// </summary>
    [Serializable]
    public class ClientWorkshopPanel
    {
        public TranslatedText JoinLobby;
        public TranslatedText Join;
        public TranslatedText PlayerName;
        public TranslatedText ConnectingWithHost;
        public TranslatedText ConnectionFailed;
        public TranslatedText Ready;
        public TranslatedText NotReady;
        public TranslatedText Disconnected;
        public TranslatedText LeaveConfirmation;
        public LobbyJoinPopups lobbyJoinPopups;
    }
    /// <summary>
    /// Messages for the outcomes of an attempt to join a lobby: one in progress, one success and
    /// eight failure cases.
    /// </summary>
    [Serializable]
    public class LobbyJoinPopups
    {
        public TranslatedText Connecting;
        public TranslatedText ConnectSuccess;
        public TranslatedText ConnectionFailed;
        public TranslatedText UnknownError;
        public TranslatedText WrongPassword;
        public TranslatedText LobbyNoPassword;
        public TranslatedText InvalidName;
        public TranslatedText LobbyFull;
        public TranslatedText GameStarted;
        public TranslatedText Unavailable;
    }
    /// <summary>
    /// Host-side text for choosing a map and creating a lobby. Creation results are kept apart in
    /// lobbyCreationPopups.
    /// </summary>
    [Serializable]
    public class HostWorkshopPanel
    {
        public TranslatedText LoadMap;
        public TranslatedText CreateMap;
        public TranslatedText MapChoiceInstruction;
        public TranslatedText PreparedMaps;
        public TranslatedText UserMaps;
        public TranslatedText NewLobby;
        public TranslatedText LobbyName;
        public TranslatedText CreateLobby;
        public TranslatedText CreatingLobby;
        public TranslatedText GameSettings;
        public TranslatedText StartGame;
        public TranslatedText CloseLobby;
        public TranslatedText CloseLobbyConfirmation;
        public TranslatedText NoClients;
        public TranslatedText PlayersList;
        public LobbyCreationPopups lobbyCreationPopups;
    }
    /// <summary>
    /// The six State fields give one label for each session state the panel can show. StartGame
    /// also exists in HostWorkshopPanel as a separate entry.
    /// </summary>
    [Serializable]
    public class HostControlPanel
    {
        public TranslatedText Title;
        public TranslatedText StartGame;
        public TranslatedText Pause;
        public TranslatedText Unpause;
        public TranslatedText SendMessageInstruction;
        public TranslatedText MessagePlaceholder;
        public TranslatedText Send;
        public TranslatedText EndGame;
        public TranslatedText ShowInExplorer;
        public TranslatedText CollectedLogs;
        public TranslatedText StateLoading;
        public TranslatedText StateWaiting;
        public TranslatedText StatePlaying;
        public TranslatedText StatePaused;
        public TranslatedText StateFinished;
        public TranslatedText StateDisconnected;
    }
    /// <summary>
    /// One success message and five failure messages for creating a lobby, the failures covering
    /// name, password, player limit, port and an unknown cause.
    /// </summary>
    [Serializable]
    public class LobbyCreationPopups
    {
        public TranslatedText LobbyCreateSuccess;
        public TranslatedText LobbyCreateUnknownFail;
        public TranslatedText LobbyCreateInvalidName;
        public TranslatedText LobbyCreateInvalidPassword;
        public TranslatedText LobbyCreateInvalidMaxplayers;
        public TranslatedText LobbyCreatePortNotAvailable;
    }
    /// <summary>
    /// Labels for the settings screen. On and Off are single shared toggle labels, not one pair per
    /// setting, so they must read correctly next to every toggle.
    /// </summary>
    [Serializable]
    public class Settings
    {
        public TranslatedText Resolution;
        public TranslatedText Language;
        public TranslatedText Windowed;
        public TranslatedText CameraMoveSensitivity;
        public TranslatedText CameraRotateSensitivity;
        public TranslatedText CameraZoomSensitivity;
        public TranslatedText SendLogs;
        public TranslatedText VolumeMaster;
        public TranslatedText VolumeMusic;
        public TranslatedText VolumeSFX;
        public TranslatedText Autosave;
        public TranslatedText VisualEffects;
        public TranslatedText On;   
        public TranslatedText Off;  
    }
    [Serializable]
    public class MapEditor
    {
        public TranslatedText FinishEditing;
        public TranslatedText NameMapInstruction;
        public TranslatedText MapNamePlaceholder;
        public TranslatedText SaveAndExit;
    }
    /// <summary>
    /// Headings for the menu tables. The class holds only the headings; which table shows which
    /// column is decided elsewhere.
    /// </summary>
    [Serializable]
    public class TableColumns
    {
        public TranslatedText ID;
        public TranslatedText Name;
        public TranslatedText Difficulty;
        public TranslatedText Size;
        public TranslatedText Length; // Map length
        public TranslatedText Scenario;
        public TranslatedText SaveDate;
        public TranslatedText PlayerName;
        public TranslatedText Readyness;
        public TranslatedText Kick;
    }
    #endregion UIElements
    /// <summary>
    /// Short words reused across many screens. CultureInfoName is a TranslatedText like the rest,
    /// so it also holds one value per language.
    /// </summary>
    [Serializable]
    public class Common
    {
        public TranslatedText Yes;
        public TranslatedText No;
        public TranslatedText Choose;
        public TranslatedText Continue;
        public TranslatedText Quit;
        public TranslatedText ExitGame;
        public TranslatedText Return;
        public TranslatedText Close;
        public TranslatedText Cancel;
        public TranslatedText Name;
        public TranslatedText Settings;
        public TranslatedText Save;
        public TranslatedText Load;
        public TranslatedText More;
        public TranslatedText Begin;
        public TranslatedText CultureInfoName;
    }
    /// <summary>
    /// parameters is a fixed set of nine named entries. elements, scenarios and preparedMaps are
    /// open-ended arrays. MapSizes and Difficulties are keyless label arrays, so a label is tied to
    /// a size or difficulty only by its index.
    /// </summary>
    [Serializable]
    public class Game
    {
        public Parameters parameters;
        public Element[] elements;
        public Scenario[] scenarios;
        public PreparedMap[] preparedMaps;
        public TranslatedText[] MapSizes;
        public TranslatedText[] Difficulties;
    }
    /// <summary>
    /// One named Parameter per quantity. Because there is no array here, adding a quantity means
    /// adding a field.
    /// </summary>
    [Serializable]
    public class Parameters
    {
        public Parameter temperature;
        public Parameter oxygen;
        public Parameter co2;
        public Parameter energy;
        public Parameter water;
        public Parameter diversity;
        public Parameter socialBenefits;
        public Parameter cost;
        public Parameter removalCost;
    }
    /// <summary>
    /// Three texts per quantity. Unit is translated as well, so each language can spell the unit
    /// its own way.
    /// </summary>
    public class Parameter
    {
        public TranslatedText Name;
        public TranslatedText Description;
        public TranslatedText Unit;
    }
    /// <summary>
    /// Name and LongName give a short and a long form of an element's title, with Description
    /// alongside.
    /// </summary>
    [Serializable]
    public class Element
    {
        public TranslatedText Name;
        public TranslatedText LongName;
        public TranslatedText Description;
    }
    /// <summary>
    /// A top-level build category. SubGroup lists its subcategories, each carrying only a name.
    /// </summary>
    [Serializable]
    public class BuildingGroup
    {
        public TranslatedText Name;
        public SubBuildingGroup[] SubGroup;
    }
    [Serializable]
    public class SubBuildingGroup
    {
        public TranslatedText Name;
    }
    /// <summary>
    /// One label per reason an action can be blocked. Field names are used exactly as spelled,
    /// including the lowercase none, because a serializer that matches by name expects keys spelled
    /// the same way.
    /// </summary>
    [Serializable]
    public class ActionBlockReasons
    {
        public TranslatedText none;
        public TranslatedText CollisionDetected;
        public TranslatedText WrongLayer;
        public TranslatedText NotEnoughGold;
        public TranslatedText EqualObjectDetected;
        public TranslatedText CantRemoveBuildings;
        public TranslatedText HasObjectOnTop;
        public TranslatedText UnderConstruction;
        public TranslatedText ParentUnderConstruction;
        public TranslatedText CantRemoveGround;
    }
    /// <summary>
    /// Scenario and PreparedMap have the same two-field shape but stay separate types, so they can
    /// change independently.
    /// </summary>
    [Serializable]
    public class Scenario
    {
        public TranslatedText Name;
        public TranslatedText Description;
    }
    [Serializable]
    public class PreparedMap
    {
        public TranslatedText Name;
        public TranslatedText Description;
    }
    /// <summary>
    /// The leaf type of the whole tree: one string per language. Its field names match the Language
    /// enum members. Either string stays null if never assigned, and nothing here falls back from
    /// one language to the other.
    /// </summary>
    [Serializable]
    public class TranslatedText
    {
        public string pl;
        public string en;
    }
    [Serializable]
    public class TranslatedFile
    {
    }
    /// <summary>
    /// A name paired with a path, both plain strings. This file does not link the class to the text
    /// tree.
    /// </summary>
    [Serializable]
    public class ConfigFile
    {
        public string name;
        public string path;
    }
    #endregion Sizes
    /// <summary>
    /// With default numbering pl is 0 and en is 1. The member names are the same as
    /// TranslatedText's string fields.
    /// </summary>
    public enum Language{pl, en}

}
