/*
 * Drives a workshop over loopback from start to finish: a Host found after Game.Start opens a
 * lobby on a free port, Client components join it, and each step waits for the network by stepping
 * engine frames. The first test follows the lifecycle in the order the host needs: join, ready,
 * load the saved map, play, exchange state, pause, send messages and commands, end, and collect
 * logs. The second test writes the raw length-prefixed protocol itself. Both tests finish with
 * Engine.Reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CoAdapt.Launcher;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.Workshop;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace CoAdapt.Tests
{
    /// <summary>A workshop over loopback: the main menu's Host, and players' Clients speaking its protocol.</summary>
    public class WorkshopTests : OwnDataFolderTests
    {
        /// <summary>Runs frames until the condition holds; fails after about 20 s.</summary>
        private static void Until(Func<bool> condition)
        {
            // The condition is checked before each frame, so a condition that already holds runs
            // no frames. 2000 rounds of about 10 ms each give the 20 s limit.
            for (int i = 0; i < 2000 && !condition(); i++)
            {
                Engine.Step();
                System.Threading.Thread.Sleep(10);
            }
            // Checking once more makes a timeout fail the test instead of returning quietly.
            Assert.True(condition());
        }

        /// <summary>A map file as the GameSaver writes it: the preview's length and PNG, then the map's JSON.</summary>
        private static string SaveMap()
        {
            byte[] png = new Texture2D(8, 8).EncodeToPNG();
            var map = new CompressedSaveData { h = new CompressedSaveData.Header { nam = "Osiedle" }, m = 20000 };
            string path = Path.Combine(Application.persistentDataPath, "map.coadapt");
            Directory.CreateDirectory(Application.persistentDataPath);
            // The layout is a 4-byte Int32 holding the PNG length, then the PNG bytes, then UTF-8
            // JSON. A reader takes the first 4 bytes as N, skips N bytes and parses the rest.
            File.WriteAllBytes(path, BitConverter.GetBytes(png.Length).Concat(png).Concat(Encoding.UTF8.GetBytes(JsonUtility.ToJson(map))).ToArray());
            return path;
        }

        [Fact]
        public void PlayersJoinTheLobbyGetTheHostsMapPlayAndHandInTheirLogs()
        {
            Game.Start();
            Host host = Object.FindObjectOfType<Host>();
            host.SetMapPath(SaveMap());
            int port = WorkshopScreenTests.FreePort();
            string created = null;
            // A capacity of 2 is what makes the fourth join fail below.
            host.StartHost(port, "Lobby1", "pass", 2, response => created = response);
            Assert.Equal(NetworkCommands.Responses.CREATE_LOBBY_SUCCESS, created);

            Client[] clients = { Object.FindObjectOfType<Client>(), new GameObject("Borys", typeof(Client)).GetComponent<Client>(),
                new GameObject("Celina", typeof(Client)).GetComponent<Client>(), new GameObject("Dawid", typeof(Client)).GetComponent<Client>() };
            // Celina's wrong password gives JLWP. Dawid's correct password still gives JLF because
            // two players already fill the lobby.
            string[] names = { "Anna1", "Borys", "Celina", "Dawid" }, passwords = { "pass", "pass", "wrong", "pass" }, answers = new string[4];
            for (int i = 0; i < 4; i++)
            {
                // The copy gives each callback its own index. The Until inside the loop makes the
                // joins sequential, so the order of the answers is fixed.
                int player = i;
                clients[i].JoinLobby(host.IPEndPoint.Address.ToString(), port, names[i], passwords[i], response => answers[player] = response);
                Until(() => answers[player] != null);
            }
            Assert.Equal(new[] { "JLS", "JLS", "JLWP", "JLF" }, answers);
            // Rejected clients are left disconnected.
            Assert.False(clients[2].IsConnected() || clients[3].IsConnected());

            Client[] players = clients.Take(2).ToArray();
            foreach (Client player in players)
            {
                player.SendReadyStateRequest(true);
            }
            // Every player must see both players as Ready, so the two lobby views agree before
            // loading starts.
            Until(() => players.All(player => player.PlayersInLobby.Count(p => p.state == "Ready") == 2));
            // The lobby list keeps the join order.
            Assert.Equal(names.Take(2), players[1].PlayersInLobby.Select(p => p.name));

            host.StartLoading();
            // The map must reach every player, and its header name and m must arrive unchanged.
            Until(() => players.All(player => player.MapFromHostLoaded));
            Assert.Equal(("Osiedle", 20000), (players[1].MapFromHost.compressedSaveData.h.nam, players[1].MapFromHost.compressedSaveData.m));
            foreach (Client player in players)
            {
                player.SendLoadingFinishedRequest();
            }
            // StartGame follows only after the host has counted every loading-finished request.
            Until(host.AreAllPlayersLoaded);
            host.StartGame();
            Until(() => players.All(player => player.State == Host.Player.LobbyState.Playing));

            players[1].SendStateDataRequest(new DateTime(2024, 5, 1), 1234.5f);
            Until(() => host.GetPlayerStateData(host.PlayersInLobby[1]).Money == 1234.5f);
            // The host stores the date as day.month.year text.
            Assert.Equal("01.05.2024", host.GetPlayerStateData(host.PlayersInLobby[1]).Time);

            host.PauseGame();
            Until(() => players.All(player => player.IsPausedByHost()));
            var received = new List<string>();
            int ended = 0;
            foreach (Client player in players)
            {
                // Commands arrive through this callback, while messages are polled with
                // TryGetMessage below. Together they make the four expected entries.
                player.SetCommandCallback(received.Add);
                // Each end-game notice is counted and answered by sending logs.
                player.SetEndGameCallback(response => { ended++; player.SendLogsRequest(); });
            }
            host.UnpauseGame();
            host.SendMessageToClients("Hello");
            host.SendCommandToClients(Host.HostInGameCommand.Money);
            Until(() =>
            {
                foreach (Client player in players)
                {
                    if (player.TryGetMessage(out string message))
                        received.Add(message);
                }
                // Checking the Playing state as well shows that unpausing restored it.
                return received.Count == 4 && players.All(player => player.State == Host.Player.LobbyState.Playing);
            });
            Assert.Equal(new[] { "GCM;50000", "GCM;50000", "Hello", "Hello" }, received.OrderBy(text => text));

            // Both clients share one data folder in this process, so each one finds this single
            // log file to send.
            Directory.CreateDirectory(Application.persistentDataPath + "/Logs");
            File.WriteAllText(Application.persistentDataPath + "/Logs/log.txt", "day 1");
            host.EndGame();
            Until(() => host.CollectedLogs == 2);
            Assert.Equal(2, ended);
            using ZipArchive logs = ZipFile.OpenRead(Path.Combine(host.LogSaveDir, "Anna1_workshop_logs.zip"));
            // The archive named after the first player holds only the log file.
            Assert.Equal("log.txt", Assert.Single(logs.Entries).FullName);
            Engine.Reset();
        }

        [Fact]
        public void ARequestOfAPlayerNoLongerInTheLobbyIsAnsweredAndTheNextOneToo()
        {
            Game.Start();
            Host host = Object.FindObjectOfType<Host>();
            host.StartHost(WorkshopScreenTests.FreePort(), "Lobby1", "pass", 2, response => { });

            // A player that timed out still reports its loading finished, then pings.
            using var connection = new TcpClient { ReceiveTimeout = 5000 };
            connection.Connect(host.IPEndPoint);
            // The stream's writer and reader frame each request and reply as an Int32 length
            // followed by UTF-8 bytes.
            var stream = new Host.ClientStream(connection);
            // The 5000 ms ReceiveTimeout makes a missing reply throw instead of blocking the test.
            string Request(params string[] request)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(NetworkCommands.MakeCommand(request));
                stream.writer.Write(bytes.Length);
                stream.writer.Write(bytes);
                return Encoding.UTF8.GetString(stream.reader.ReadBytes(stream.reader.ReadInt32()));
            }
            // Anna1 never joined, so loading-finished gets INVALID_COMMAND. The connection stays
            // open and answers the next ping with PING_DISCONNECTED.
            Assert.Equal(NetworkCommands.Responses.INVALID_COMMAND, Request(NetworkCommands.Requests.LOADING_FINISHED, "Anna1"));
            Assert.Equal(NetworkCommands.Responses.PING_DISCONNECTED, Request(NetworkCommands.Requests.PING, "Anna1"));
            Engine.Reset();
        }
    }
}
