/*
 * Uses the main menu's workshop panel through device lines: a host creating a lobby from a
 * prepared map, a client joining a host started in code with a wrong and then the right password
 * until kicked, and a hosted game run to its end with its logs collected. Run sends lines and
 * discards the output. Until steps frames with short sleeps, so connections get wall-clock time.
 * FreePort picks a loopback port. Each test ends with Engine.Reset.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CoAdapt.Launcher;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Workshop;
using Taldatec.Localization_v2;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace CoAdapt.Tests
{
    /// <summary>The workshop panel of "MainMenu" as a player uses it, by the device's input lines.</summary>
    public class WorkshopScreenTests : OwnDataFolderTests
    {
        /// <summary>
        /// This is the path prefix of every panel control the lines click or type into.
        /// </summary>
        private const string PANEL = "Canvas/MainOptions/_multiplayerPanel";
        /// <summary>
        /// This is the key prefix of the panel's messages; the tests compare localization keys, not
        /// displayed text.
        /// </summary>
        private const string POPUPS = "UI.mainMenu.workshopPanel.";

        private static void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                Device.Run(line, TextWriter.Null);
                Engine.Step();
            }
        }

        /// <summary>Runs frames at about the game's pace until the condition holds, at most 20 s.</summary>
        private static void Until(System.Func<bool> condition)
        {
            // The loop ends when the condition holds or after 20 s; it never fails by itself, so
            // callers assert afterwards.
            for (var clock = Stopwatch.StartNew(); !condition() && clock.Elapsed.TotalSeconds < 20;)
            {
                Engine.Step();
                System.Threading.Thread.Sleep(10);
            }
        }

        internal static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read and then released for the
            // lobby.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>The host's way from the workshop button to its lobby, on a prepared map.</summary>
        private static void CreateLobby(int port, string name)
        {
            // The host path is: workshop button, host, first prepared map row, choose map, port,
            // lobby name, 4 players, create.
            Run("click Canvas/MainOptions/_multiplayerButton", $"click {PANEL}/_clientHostChoice/_hostButton",
                $"click {PANEL}/_savedMapChoice/PreparedMapChoice/_mapsContainer/PreparedMapRow(Clone)/_rowButton",
                $"click {PANEL}/_savedMapChoice/PreparedMapChoice/_chooseMapButton",
                $"type {PANEL}/_lobbySettings/_portInputField {port}", $"type {PANEL}/_lobbySettings/_lobbyNameInputField {name}",
                $"type {PANEL}/_lobbySettings/_maxPlayersInputField 4", $"click {PANEL}/_lobbySettings/_createLobbyButton");
        }

        /// <summary>
        /// Reads the localization key of the named form's message, such as _lobbySettings or
        /// _workshopChoice.
        /// </summary>
        private static string Message(string form) => Device.Find($"{PANEL}/{form}/_message").GetComponent<TranslationTextElementScript>().ConfigElementKey;

        [Fact]
        public void TheLobbyFormShowsTheHostsRefusalAndTheJoinFormAWrongPasswordThenTheLobbyUntilKicked()
        {
            int port = FreePort();
            Game.Start();
            CreateLobby(port, "W1");
            // The name "W1" is refused with the invalid-name message.
            Assert.Equal(POPUPS + "hostWorkshopPanel.lobbyCreationPopups.LobbyCreateInvalidName", Message("_lobbySettings"));

            // A host is started directly on the same port with password "pass" and 2 players; its
            // response is ignored.
            Object.FindObjectOfType<Host>().StartHost(port, "Lobby1", "pass", 2, response => { });
            string join = $"{PANEL}/_workshopChoice";
            // Two back clicks return to the client/host choice, and the client then fills the join
            // form.
            Run($"click {PANEL}/_backButton", $"click {PANEL}/_backButton", $"click {PANEL}/_clientHostChoice/_clientButton",
                $"type {join}/_addressInputField 127.0.0.1", $"type {join}/_portInputField {port}", $"type {join}/_playerNameInputField Anna1",
                $"type {join}/_passwordInputField wrong", $"click {join}/_joinButton");
            string connecting = POPUPS + "clientWorkshopPanel.lobbyJoinPopups.Connecting";
            // This waits until the message leaves "Connecting", so the check sees the server's
            // answer.
            Until(() => Message("_workshopChoice") != connecting);
            Assert.Equal(POPUPS + "clientWorkshopPanel.lobbyJoinPopups.WrongPassword", Message("_workshopChoice"));

            Run($"type {join}/_passwordInputField pass", $"click {join}/_joinButton");
            Until(() => Device.Find($"{PANEL}/_clientLobby/_table/_rowsLayoutGroup/Row(Clone)") != null);
            // The text at index 1 of the first row holds the player's name.
            Assert.Equal("Anna1", Device.Find($"{PANEL}/_clientLobby/_table/_rowsLayoutGroup/Row(Clone)/Text(Clone)[1]").GetComponent<TMPro.TextMeshProUGUI>().text);

            // Kicked by the host: the join form is back and says so.
            Object.FindObjectOfType<Host>().KickPlayer("Anna1");
            // The join form being found again shows the client has left the lobby.
            Until(() => Device.Find(join) != null);
            Assert.Equal(POPUPS + "clientWorkshopPanel.Disconnected", Message("_workshopChoice"));
            // The engine is reset so the host and its connections do not carry into other tests.
            Engine.Reset();
        }

        [Fact]
        public void TheHostPlaysItsOwnLobbyFromTheControlPanelToTheEndAndCollectsItsLogs()
        {
            Game.Start();
            CreateLobby(FreePort(), "Lobby1");
            Host host = Object.FindObjectOfType<Host>();
            // The host is the only player here.
            Until(host.AreAllPlayersReady);
            Run("wait 1", $"click {PANEL}/_hostLobby/_startGameButton");
            Until(host.AreAllPlayersLoaded);
            GeneralData money = Object.FindObjectOfType<GeneralData>();
            int before = money.Money;
            // The control panel starts the game and then adds money; Until waits for at least
            // 50000 more.
            Run("wait 1", "click HUD/HostControlPanel/_startGameButton", "click HUD/HostControlPanel/_moneyButton");
            Until(() => money.Money >= before + 50000);
            Run("click HUD/HostControlPanel/_endGameButton");
            // With a single player, one collected log means every log is in.
            Until(() => host.CollectedLogs == 1);

            Assert.Equal(Host.Player.LobbyState.Finished, host.PlayersInLobby[0].State);
            Assert.NotNull(Device.Find("HUD/WorkshopUI/_endGamePanel"));
            // The logs are saved as a zip named after the lobby.
            Assert.True(File.Exists(Path.Combine(host.LogSaveDir, "Lobby1_workshop_logs.zip")));
            Engine.Reset();
        }
    }
}
