/*
 * Builds the workshop screens in code and wires them together. BuildWorkshopPanel creates each
 * sub-panel of a WorkshopPanel in turn and passes it, along with the shared Client, Host and
 * LoadingScreen, to fields of the panel and of the sub-panels that use it. BuildWorkshopHud does
 * the same for WorkshopUI and HostControlPanel on the HUD canvas. Every reference goes through
 * SetGameField by field name. The helpers differ in what they hand over: SubPanel and Confirmation
 * give the panel a GameObject, Labelled gives its owner the component itself, and Labels only
 * labels children it finds, creating none.
 */
using System.Collections.Generic;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.CoAdapt.UI;
using Taldatec.CoAdapt.UI.MainMenu;
using Taldatec.CoAdapt.Workshop;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Logger = Taldatec.CoAdapt.Logger.Logger;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// The workshop's screens. "MainMenu": WorkshopPanel's sub-panels (host or participant; the host's map: prepared, own or
    /// a new area; the lobby's settings and the host's lobby; the join form and the participant's lobby) with the
    /// confirmations of closing and leaving a lobby, and the scenario a workshop plays. "SampleScene 1": WorkshopUI
    /// (waiting, paused, the end, the connection) and the host's control panel.
    /// </summary>
    public static partial class Scenes
    {
        private const string WORKSHOP = "UI.mainMenu.workshopPanel.";

        private static void BuildWorkshopPanel(WorkshopPanel panel, Transform prefabs, LoadingScreen loadingScreen, GameLoader gameLoader, Client client, Host host)
        {
            // The loading screen's workshop scenario is the first entry ScenarioAssets() returns,
            // so the order of that result decides which scenario is chosen.
            SetGameField(loadingScreen, "_workshopScenario", ScenarioAssets()[0]);

            // Both role buttons sit under the choice sub-panel but are stored on the panel itself,
            // because Labelled stores each widget on its owner argument.
            Transform hostOrClient = SubPanel<RectTransform>(panel, "_clientHostChoice");
            Labelled<Button>(panel, hostOrClient, "_clientButton", WORKSHOP + "Client");
            Labelled<Button>(panel, hostOrClient, "_hostButton", WORKSHOP + "Host");

            Transform maps = SubPanel<RectTransform>(panel, "_savedMapChoice");
            MapChoices(panel, maps, prefabs, gameLoader);
            Labelled<Button>(panel, maps, "_newMapButton", WORKSHOP + "hostWorkshopPanel.CreateMap");
            // The boundaries choice is built under the panel's own transform, beside the
            // sub-panels rather than inside the map choice. Its "_chooseButton" child is found by
            // name; if that child is missing, Find gives null and the GetComponent call throws a
            // NullReferenceException.
            MapBoundariesChoice boundaries = BuildMapBoundariesChoice(panel.transform);
            SetGameField(panel, "_mapBoundariesChoice", boundaries.gameObject);
            SetGameField(panel, "_chooseMapBoundaries", boundaries.transform.Find("_chooseButton").GetComponent<Button>());

            // LobbySettings gets the panel, the host and the client, and its five input and button
            // children are labelled after Widgets has run on it.
            var settings = SubPanel<LobbySettings>(panel, "_lobbySettings");
            SetGameField(settings, "_workshopPanel", panel);
            SetGameField(settings, "_host", host);
            SetGameField(settings, "_client", client);
            Labels(Widgets(settings), ("_portInputField", WORKSHOP + "Port"), ("_lobbyNameInputField", WORKSHOP + "LobbyName"), ("_passwordInputField", WORKSHOP + "Password"),
                ("_maxPlayersInputField", WORKSHOP + "MaxPlayers"), ("_createLobbyButton", WORKSHOP + "hostWorkshopPanel.CreateLobby"));

            // TableContentHostLobby is added to the same GameObject as HostLobby, and both the
            // host and the lobby's _tableContent refer to that one component.
            var hostLobby = SubPanel<HostLobby>(panel, "_hostLobby", typeof(TableContentHostLobby));
            SetGameField(hostLobby.GetComponent<TableContentHostLobby>(), "_host", host);
            SetGameField(hostLobby, "_tableContent", hostLobby.GetComponent<TableContentHostLobby>());
            SetGameField(hostLobby, "_workshopPanel", panel);
            SetGameField(hostLobby, "_loadingScreen", loadingScreen);
            SetGameField(hostLobby, "_host", host);
            // The player row prefab sits under the prefabs root; its "_kickButton" child is
            // labelled once here, before the prefab goes to the host lobby.
            var row = Widgets(Ui<PlayerListRow>(prefabs, "PlayerListRow"));
            Label(row.transform.Find("_kickButton"), "UI.mainMenu.tableColumns.Kick");
            SetGameField(hostLobby, "_playerListRowPrefab", row);
            Labels(Widgets(hostLobby), ("_startGameButton", WORKSHOP + "hostWorkshopPanel.StartGame"));
            // The close button is a child of the host lobby but is stored on the panel, like the
            // confirmation popup built next.
            Labelled<Button>(panel, hostLobby.transform, "_closeLobby", WORKSHOP + "hostWorkshopPanel.CloseLobby");
            // The yes button that Confirmation returns is discarded here; the panel still holds it
            // under the popup's name plus "YesButton".
            Confirmation(panel, hostLobby.transform, "_areUSureHost", WORKSHOP + "hostWorkshopPanel.CloseLobbyConfirmation");

            var join = SubPanel<WorkshopChoice>(panel, "_workshopChoice");
            SetGameField(join, "_workshopPanel", panel);
            SetGameField(join, "_client", client);
            Labels(Widgets(join), ("_addressInputField", WORKSHOP + "IP"), ("_portInputField", WORKSHOP + "Port"), ("_playerNameInputField", WORKSHOP + "clientWorkshopPanel.PlayerName"),
                ("_passwordInputField", WORKSHOP + "Password"), ("_joinButton", WORKSHOP + "clientWorkshopPanel.Join"));

            var clientLobby = SubPanel<ClientLobby>(panel, "_clientLobby");
            SetGameField(clientLobby, "_workshopPanel", panel);
            SetGameField(clientLobby, "_client", client);
            SetGameField(clientLobby, "_loadingScreen", loadingScreen);
            // The client lobby's leave button is the yes button of its confirmation, so the same
            // Button is also on the panel as "_areUSureClientYesButton", and pressing it both
            // hides the popup and runs the lobby's own listeners.
            SetGameField(clientLobby, "_leaveButton", Confirmation(panel, clientLobby.transform, "_areUSureClient", WORKSHOP + "clientWorkshopPanel.LeaveConfirmation"));
            Labels(Widgets(clientLobby), ("_readyToggle", WORKSHOP + "clientWorkshopPanel.Ready"));
            // The table is a child of the client lobby and carries TableContentClientLobby on its
            // own GameObject; the next two lines point the table and that component at each
            // other's shared instances.
            var table = Ui<Table>(clientLobby.transform, "_table", typeof(TableContentClientLobby));
            SetGameField(table.GetComponent<TableContentClientLobby>(), "_client", client);
            SetGameField(table, "_content", table.GetComponent<TableContentClientLobby>());
            // Column widths add up to 1 (0.1 + 0.6 + 0.3). Unlike the labels above, these
            // translation keys carry no prefix.
            SetGameField(table, "_columns", new List<Table.Column>
            {
                new Table.Column { TranslationKey = "ID", Width = 0.1f }, new Table.Column { TranslationKey = "Name", Width = 0.6f },
                new Table.Column { TranslationKey = "Readyness", Width = 0.3f }
            });
            // The header, row, bar and text parts are built under the prefabs root. The row is a
            // Button, and the text carries TranslationTextElementScript beside its
            // TextMeshProUGUI.
            SetGameField(table, "_headerContainer", Ui<Image>(prefabs, "Header").rectTransform);
            SetGameField(table, "_rowContainer", Ui<Button>(prefabs, "Row"));
            SetGameField(table, "_bar", Ui<RectTransform>(prefabs, "Bar"));
            SetGameField(table, "_text", Ui<TextMeshProUGUI>(prefabs, "Text", typeof(TranslationTextElementScript)));
            SetGameField(table, "_emptyTableText", Label(table.transform, WORKSHOP + "EmptyLobby", "_emptyTableText"));
            Widgets(table);
        }

        /// <summary>A sub-panel of the workshop panel, named after its field.</summary>
        private static T SubPanel<T>(WorkshopPanel panel, string field, params System.Type[] components) where T : Component
        {
            // Extra component types go to Ui with the panel, such as TableContentHostLobby for the
            // host lobby. The panel then receives the GameObject, while the caller keeps the T
            // component.
            var subPanel = Ui<T>(panel.transform, field, components);
            SetGameField(panel, field, subPanel.gameObject);
            return subPanel;
        }

        /// <summary>A widget of the owner under the parent, named after the owner's field, with a translated label.</summary>
        private static T Labelled<T>(Component owner, Transform parent, string field, string key) where T : Component
        {
            // Unlike SubPanel, this gives the owner the widget component itself. The parent may
            // differ from the owner, as with the close button, which sits under the host lobby but
            // is stored on the panel.
            var widget = Ui<T>(parent, field);
            Label(widget.transform, key);
            SetGameField(owner, field, widget);
            return widget;
        }

        private static void Labels(Component owner, params (string widget, string key)[] labels)
        {
            // Each pair names a child of the owner and its translation key; Find looks only under
            // the owner and creates nothing, so the child must already exist.
            foreach ((string widget, string key) in labels)
            {
                Label(owner.transform.Find(widget), key);
            }
        }

        /// <summary>A question with yes and no, hidden until asked; either answer hides it. Returns the yes button.</summary>
        private static Button Confirmation(WorkshopPanel panel, Transform parent, string field, string key)
        {
            // For field "_areUSureHost", the popup is stored on the panel as "_areUSureHost" and
            // its yes button as "_areUSureHostYesButton"; the no button always gets the name
            // "_noButton" and is stored nowhere.
            var popup = Ui<RectTransform>(parent, field);
            SetGameField(panel, field, popup.gameObject);
            Label(popup, key);
            var yes = Labelled<Button>(panel, popup, field + "YesButton", "common.Yes");
            var no = Ui<Button>(popup, "_noButton");
            Label(no.transform, "common.No");
            // Both buttons get the hiding listener, so either answer closes the popup alongside
            // whatever other listeners the button has.
            foreach (Button answer in new[] { yes, no })
            {
                answer.onClick.AddListener(() => popup.gameObject.SetActive(false));
            }
            popup.gameObject.SetActive(false);
            return yes;
        }

        /// <summary>What a workshop's game shows: WorkshopUI for every player, the control panel for the host.</summary>
        private static void BuildWorkshopHud()
        {
            // GameObject.Find only returns an active object named "HUD"; without one, the
            // .transform access throws a NullReferenceException, so the canvas must exist before
            // this runs.
            Transform canvas = GameObject.Find("HUD").transform;
            // The prefabs root is inactive, so the player row prefab built under it stays hidden
            // and its components do not run.
            Transform prefabs = new GameObject("WorkshopPrefabs").transform;
            prefabs.gameObject.SetActive(false);

            var workshop = Ui<WorkshopUI>(canvas, "WorkshopUI");
            SetGameField(workshop, "_summaryPanel", Find<SummaryPanel>());
            SetGameField(workshop, "_logger", Find<Logger>());
            SetGameField(workshop, "_popupsDisplayer", Find<LogPopupsDisplayer>());
            SetGameField(workshop, "_generalData", Find<GeneralData>());
            SetGameField(workshop, "_gameTimer", Find<GameTimer>());
            SetGameField(workshop, "_storyModeController", Find<StoryModeController>());
            // Each pair is a child panel of WorkshopUI and the last part of its key; for example,
            // "_pausePanel" gets "UI.workshop.PausedMessage". Widgets(workshop) is called on each
            // of the three passes, and every panel ends hidden.
            foreach ((string panel, string key) in new[] { ("_waitingPanel", "WaitingMessage"), ("_pausePanel", "PausedMessage"), ("_endGamePanel", "FinishedMessage") })
            {
                Label(Widgets(workshop).transform.Find(panel), "UI.workshop." + key);
                workshop.transform.Find(panel).gameObject.SetActive(false);
            }

            var control = At(Ui<HostControlPanel>(canvas, "HostControlPanel"), -600f, 0f);
            SetGameField(control, "_rowPrefab", Widgets(Ui<HostControlPanelPlayerListRow>(prefabs, "PlayerRow")));
            // With this prefix, "Title" becomes
            // "UI.mainMenu.workshopPanel.hostControlPanel.Title"; the title and all seven child
            // labels share it.
            string keys = WORKSHOP + "hostControlPanel.";
            // The title label goes on the control panel's own transform rather than a child, and
            // Widgets(control) runs before Labels looks up the children.
            Label(Widgets(control).transform, keys + "Title");
            Labels(control, ("_startGameButton", keys + "StartGame"), ("_pauseButton", keys + "Pause"), ("_unpauseButton", keys + "Unpause"),
                ("_messageInputField", keys + "SendMessageInstruction"), ("_sendButton", keys + "Send"), ("_endGameButton", keys + "EndGame"),
                ("_collectedLogsText", keys + "CollectedLogs"));
            ClickSounds(workshop.transform, control.transform, prefabs);
            OnUiLayer(workshop.transform, control.transform, prefabs);
        }
    }
}
