/*
 * Runs the host side of a lobby over TCP. StartHost checks the settings, opens a listener on the
 * machine's outgoing IPv4 address and starts a background listen thread. That thread accepts
 * clients asynchronously and checks each connection for a length-prefixed request. It answers each
 * request through HandleRequest and may then send a file or receive a log upload on the same
 * stream. A valid join creates a Player with its own message and command queues and a record of
 * its last state data. The main thread counts down each player's lifetime in Update, pings restore
 * it, and the listen thread drops players whose lifetime runs out; the host's WorkshopState, set
 * by the public game methods, reaches players as ping answers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;
using UnityEngine;

namespace Taldatec.CoAdapt.Workshop
{
    public class Host : MonoBehaviour
    {
        public delegate void ReadynessEvent();
        /// <summary>
        /// Receives the single result tag of StartHost, one of the CREATE_LOBBY values in
        /// NetworkCommands.Responses; it is invoked synchronously on the caller's thread.
        /// </summary>
        public delegate void Callback(string response);

        public string LobbyName { get { return _lobbyName; } }
        public string LobbyPassword { get { return _lobbyPassword; } }
        public int MaxPlayers { get { return _maxPlayers; } }
        public IPEndPoint IPEndPoint { get { return _ipEndPoint; } }
        /// <summary>
        /// Returns whatever list is current at the moment of the call; joins and removals assign a
        /// new list, so a reference the caller keeps does not show later changes.
        /// </summary>
        public List<Player> PlayersInLobby { get { return _playersInLobby; } }
        public List<Player> DisconnectedPlayers { get { return _disconnectedPlayers; } }
        public string LogSaveDir{ get { return _logSaveDir; } }
        /// <summary>
        /// Counts every upload saved by ReadLogData, so a second upload under the same player name
        /// overwrites the file but still adds one.
        /// </summary>
        public int CollectedLogs { get { return _collectedLogs; } }

        /// <summary>
        /// Upper bound for maxPlayers in StartHost; the lower bound there is 2.
        /// </summary>
        private const int MAX_MAX_PLAYERS = 10;
        /// <summary>
        /// Seconds a player may go without a ping: Update subtracts Time.deltaTime, HandlePing
        /// resets it to this value, and RemoveDeadClients drops the player once it falls below
        /// zero.
        /// </summary>
        private const float MAX_LIFETIME = 8f;

        [SerializeField]
        private bool _debugLogs;
        /// <summary>
        /// Used only as the target of a UDP connect in GetLocalIPAddress, which makes the OS choose
        /// the local address it would route from.
        /// </summary>
        [SerializeField]
        private string _addressLookupHost = "8.8.8.8";
        /// <summary>
        /// Request tags whose exchanges LogCommunication never prints, even with _debugLogs on.
        /// </summary>
        private readonly string[] LOG_IGNORE = new string[] { NetworkCommands.Requests.GET_PLAYERS_IN_LOBBY, NetworkCommands.Requests.PING, NetworkCommands.Requests.SEND_STATE_DATA };

        /// <summary>
        /// Loop condition of ListenThread, also checked by the accept callback; it is written on
        /// the main thread by StartHost, StopHost and OnDestroy and read on the other threads.
        /// </summary>
        private bool _lobbyOpen;

        private TcpListener _listener;
        /// <summary>
        /// Every accepted connection, whether or not it joined as a player; the accept callback and
        /// the listen thread touch it under lock(_clients), and entries stay until CleanUp, also
        /// after the player leaves.
        /// </summary>
        private List<ClientStream> _clients;
        private Thread _listenThread;

        // Hosted Workshop game data
        private List<Player> _playersInLobby;    // replaced, not changed in place: the main thread reads it while the listen thread lets players in and out
        private string _lobbyName;
        private string _lobbyPassword;
        private int _maxPlayers;
        private IPEndPoint _ipEndPoint;
        /// <summary>
        /// Selects which GET_GAME_MAP tag is answered; when false, FileTransfer streams the file at
        /// _mapPath right after the response.
        /// </summary>
        private bool _isMapPrepared;
        private string _mapPath;
        private string _logSaveDir;
        private int _collectedLogs;

        private WorkshopState _state;            // current state of our game
        /// <summary>
        /// HandlePing checks this before any state or queue answer.
        /// </summary>
        private bool _hostDisconnected;

        // Data saved for each individual player
        private Dictionary<Player, PlayerQueues> _playerQueues;
        private Dictionary<Player, PlayerStateData> _playerStateDatas;                      // store last state data of the player
        private List<Player> _disconnectedPlayers;                                         // replaced, not changed in place, as _playersInLobby

        /// <summary>
        /// Wraps one accepted connection; reader and writer share the same NetworkStream, so
        /// requests, responses and file bytes form one ordered byte sequence per client.
        /// </summary>
        public class ClientStream
        {
            public TcpClient client;
            public NetworkStream stream;
            public BinaryReader reader;
            public BinaryWriter writer;
            public BufferedStream bufferedStream;

            public ClientStream(TcpClient client)
            {
                this.client = client;
                stream = client.GetStream();
                reader = new BinaryReader(stream);
                writer = new BinaryWriter(stream);
                bufferedStream = new BufferedStream(stream);
            }
        }

        public class Player
        {
            /// <summary>
            /// Players are matched to connections by this reference in
            /// RemovePlayerFromLobbyByClient.
            /// </summary>
            public ClientStream Client;
            public string Name;
            public LobbyState State;
            public float lifetime;
            public Player(ClientStream client, string name)
            {
                this.Client = client;
                Name = name;
                State = LobbyState.NotReady;
                lifetime = MAX_LIFETIME;
            }

            /// <summary>
            /// Set on the host from client requests (SET_READY_STATE, LOADING_STARTED and the like)
            /// and compared with WorkshopState in HandlePing to decide what a ping answer orders.
            /// </summary>
            public enum LobbyState
            {
                NotReady,       // Not ready to start.
                Ready,          // Ready to start.
                Loading,        // Loading scene.
                Waiting,        // Waiting for the others to finish loading scene.
                Playing,        // Playing.
                Paused,         // Game is paused.
                Finished,       // Ended the game.
                Disconnected,
                JoinFailed,     // Client only: the host refused to let it join.
                Joined          // Client only: in the lobby, readiness not set yet.
            }
        }

        /// <summary>
        /// Messages are delivered one per ping answer; commands are only announced by a ping and
        /// then fetched with GET_COMMAND.
        /// </summary>
        private class PlayerQueues
        {
            public Queue<string> WaitingMessages;
            public Queue<string> WaitingCommands;

            public PlayerQueues()
            {
                WaitingMessages = new Queue<string>();
                WaitingCommands = new Queue<string>();
            }
        }

        /// <summary>
        /// Last values reported by SEND_STATE_DATA; Time is kept as the received text.
        /// </summary>
        public class PlayerStateData
        {
            public float Money;
            public string Time = "";
            public PlayerStateData() { }
        }

        /// <summary>
        /// SendCommandToClients turns Money into a GET_COMMAND_MONEY command with the amount 50000.
        /// </summary>
        public enum HostInGameCommand
        {
            Money
        }

        /// <summary>
        /// Transitions made by the public methods: Lobby to Wait (StartLoading), Wait or Pause to
        /// Game (StartGame), Game and Pause back and forth, Game to Finish (EndGame, also reached
        /// when every player reports GAME_FINISHED).
        /// </summary>
        public enum WorkshopState
        {
            Lobby,
            Wait,
            Game,
            Pause,
            Finish
        }

        /// <summary>
        /// Creates the collections, so StartHost and the other methods must only run after Unity
        /// has called Start on this component.
        /// </summary>
        private void Start()
        {
            _clients = new List<ClientStream>();
            _playersInLobby = new List<Player>();
            _playerQueues = new Dictionary<Player, PlayerQueues>();
            _playerStateDatas = new Dictionary<Player, PlayerStateData>();
            _disconnectedPlayers = new List<Player>();
            _hostDisconnected = false;

            _logSaveDir = Application.persistentDataPath + "/WorkshopLogs";
            _collectedLogs = 0;
        }

        /// <summary>
        /// Runs on the main thread and is the only place lifetimes decrease; at 60 frames per
        /// second each frame takes about 0.0167, so about 8 seconds without a ping leave a lifetime
        /// below zero.
        /// </summary>
        private void Update()
        {
            foreach (Player player in _playersInLobby)
            {
                if(player != null)
                    player.lifetime -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Clearing the flag ends the ListenThread loop at its next check, and that thread then
        /// runs CleanUp.
        /// </summary>
        private void OnDestroy()
        {
            _lobbyOpen = false;
        }

        /// <summary>
        /// Checks run in order and the first failure invokes the callback with its tag and returns:
        /// name of 5 to 20 ASCII letters or digits, password empty or 3 to 20 of them, maxPlayers 2
        /// to 10, port free. Success is reported before the listen thread starts.
        /// </summary>
        public void StartHost(int port, string lobbyName, string password, int maxPlayers, Callback callback)
        {
            // game data validation
            if (!Regex.Match(lobbyName, @"^[a-zA-Z0-9]{5,20}$").Success)
            {
                callback.Invoke(NetworkCommands.Responses.CREATE_LOBBY_INVALID_NAME);
                return;
            }
            // An empty password means a lobby without password; ValidateJoinLobby then accepts
            // only an empty password from joiners.
            if(password.Length>0 && !Regex.Match(password, @"^[a-zA-Z0-9]{3,20}$").Success)
            {
                callback.Invoke(NetworkCommands.Responses.CREATE_LOBBY_INVALID_PASSWORD);
                return;
            }
            if (maxPlayers < 2 || maxPlayers > MAX_MAX_PLAYERS)
            {
                callback.Invoke(NetworkCommands.Responses.CREATE_LOBBY_INVALID_MAXPLAYERS);
                return;
            }
            if (!IsPortAvailable(port))
            {
                callback.Invoke(NetworkCommands.Responses.CREATE_LOBBY_PORT_NOT_AVAILABLE);
                return;
            }

            _lobbyName = lobbyName;
            _lobbyPassword = password;
            _maxPlayers = maxPlayers;

            // An exception from GetLocalIPAddress is not caught here, so it reaches the caller of
            // StartHost without a callback.
            _ipEndPoint = new IPEndPoint(GetLocalIPAddress(), port);

            try
            {
                _listener = new TcpListener(_ipEndPoint);
                // ReuseAddress must be set before Start so the port can be bound again while a
                // socket from an earlier session still holds it.
                _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _listener.Start();
            }
            catch (Exception)
            {
                _listener.Stop();
                callback.Invoke(NetworkCommands.Responses.CREATE_LOBBY_FAIL);
                return;
            }

            // Set before the thread starts, because ListenThread would leave its loop at once
            // while this is false.
            _lobbyOpen = true;
            _state = WorkshopState.Lobby;
            callback(NetworkCommands.Responses.CREATE_LOBBY_SUCCESS);

            if (_debugLogs)
                Debug.Log(string.Format("Server started on {0}", _ipEndPoint));

            _listenThread = new Thread(new ThreadStart(this.ListenThread));
            _listenThread.Start();
        }

        public void StopHost()
        {
            // Walks from the end because each removal assigns a shorter list, so the next lower
            // index is still inside it.
            for (int i = _playersInLobby.Count - 1; i >= 0; --i)
            {
                RemovePlayerFromLobbyByClient(_playersInLobby[i].Client);
            }
            // Ending the loop makes ListenThread run CleanUp, which closes the client sockets.
            _lobbyOpen = false;
            _listener.Stop();
        }

        /// <summary>
        /// The name must belong to a player in the lobby: otherwise GetPlayerInLobbyByName returns
        /// null and reading Client throws. The connection stays open, and the kicked client's next
        /// ping by name gets PING_DISCONNECTED.
        /// </summary>
        public void KickPlayer(string playerName)
        {
            if (_debugLogs)
            {
                Debug.Log("kicking player");
            }
            ClientStream clientStream = GetPlayerInLobbyByName(playerName).Client;
            RemovePlayerFromLobbyByClient(clientStream);
        }

        /// <summary>
        /// Players that are Ready receive PING_START_LOADING on their next ping once the state is
        /// Wait; a call in any other state does nothing.
        /// </summary>
        public void StartLoading()
        {
            if (_state != WorkshopState.Lobby)
                return;

            _state = WorkshopState.Wait;
        }

        public void StartGame()
        {
            if (_state != WorkshopState.Wait && _state != WorkshopState.Pause)
                return;

            _state = WorkshopState.Game;
        }

        public void PauseGame()
        {
            if (_state != WorkshopState.Game)
                return;

            _state = WorkshopState.Pause;
        }

        public void UnpauseGame()
        {
            if (_state != WorkshopState.Pause)
                return;

            _state = WorkshopState.Game;
        }

        /// <summary>
        /// Also called on the listen thread when the last player reports GAME_FINISHED.
        /// </summary>
        public void EndGame()
        {
            if (_state != WorkshopState.Game)
                return;

            _state = WorkshopState.Finish;
        }

        /// <summary>
        /// An empty lobby counts as not ready; every player must be exactly Ready, the same pattern
        /// as the two checks below.
        /// </summary>
        public bool AreAllPlayersReady()
        {
            if (_playersInLobby.Count == 0)
                return false;
            foreach (Player player in _playersInLobby)
            {
                if (player.State != Player.LobbyState.Ready)
                    return false;
            }

            return true;
        }

        public bool AreAllPlayersLoaded()
        {
            if (_playersInLobby.Count == 0)
                return false;
            foreach (Player player in _playersInLobby)
            {
                if (player.State != Player.LobbyState.Waiting)
                    return false;
            }
            return true;
        }

        public bool AreAllPlayersFinished()
        {
            if (_playersInLobby.Count == 0)
                return false;
            foreach (Player player in _playersInLobby)
            {
                if (player.State != Player.LobbyState.Finished)
                    return false;
            }
            return true;
        }

        public void SetIsMapPrepared(bool value)
        {
            _isMapPrepared = value;
        }

        public void SetMapPath(string path)
        {
            _mapPath = path;
        }

        public bool IsPlaying()
        {
            return _state == WorkshopState.Game;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a Player not created by ValidateJoinLobby.
        /// </summary>
        public PlayerStateData GetPlayerStateData(Player player)
        {
            return _playerStateDatas[player];
        }

        /// <summary>
        /// Each player in the lobby at the time of the call gets its own queued copy, handed out
        /// one message per ping.
        /// </summary>
        public void SendMessageToClients(string message)
        {
            foreach (Player player in _playersInLobby) {
                _playerQueues[player].WaitingMessages.Enqueue(message);
            }
        }

        /// <summary>
        /// The queued text is a whole command such as "GCM;50000", returned as is to GET_COMMAND; a
        /// value other than Money would queue an empty string.
        /// </summary>
        public void SendCommandToClients(HostInGameCommand command)
        {
            string commandString = "";
            if (command == HostInGameCommand.Money)
            {
                commandString = NetworkCommands.MakeCommand(
                    NetworkCommands.Responses.GET_COMMAND_MONEY,
                    "50000"
                );
            }

            // order the player to send money command
            foreach (Player player in _playersInLobby)
            {
                _playerQueues[player].WaitingCommands.Enqueue(commandString);
            }
        }

        /// <summary>
        /// Handles at most one request per client per loop pass; after the response come any file
        /// bytes, then logging. The outer catch logs stream errors, so one broken connection does
        /// not stop the pass over the other clients.
        /// </summary>
        private void ListenRequest(ClientStream client)
        {
            try
            {
                // All clients are read on one thread, so only a connection with bytes waiting is
                // read; a blocking read on an idle client would stall the others.
                if (client.stream.DataAvailable)
                {
                    var request = ReadRequest(client);
                    string response;
                    try
                    {
                        response = HandleRequest(client, request);
                    }
                    catch (Exception e)
                    {
                        // a request the lobby cannot serve (a bad field, a player no longer in it) is still answered
                        Debug.LogError(e);
                        response = NetworkCommands.MakeCommand(NetworkCommands.Responses.INVALID_COMMAND);
                    }
                    SendResponse(client, response);

                    // Runs after the response so the client reads the tag first and knows whether
                    // file bytes follow.
                    FileTransfer(client, response);
                    LogCommunication(request, response);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// A request frame is a 4-byte little-endian Int32 length and then that many UTF-8 bytes;
        /// for example "P;Player1" arrives as length 9 followed by 9 bytes.
        /// </summary>
        private string ReadRequest(ClientStream client)
        {
            int length = client.reader.ReadInt32();
            var bytes = client.reader.ReadBytes(length);
            string result = Encoding.UTF8.GetString(bytes);
            return result;
        }

        /// <summary>
        /// Field 0 of the split request is the tag and later fields are its arguments; a missing
        /// field or a player not found throws, which ListenRequest answers with INVALID_COMMAND.
        /// Players are found by the name in the request, not by the connection it came from.
        /// </summary>
        private string HandleRequest(ClientStream client, string request)
        {
            string[] command = NetworkCommands.ReadCommand(request);
            string rTag = command[0];      // request tag

            switch (rTag)
            {
                case NetworkCommands.Requests.PING:
                    {
                        Player player = GetPlayerInLobbyByName(command[1]);
                        return HandlePing(player);
                    }
                // The answer carries the lobby name and max players on failure too, for example
                // "JLS;Lobby1;4" on success.
                case NetworkCommands.Requests.JOIN_LOBBY:
                    {
                        string name = command[1];
                        string password = command[2];
                        string joinResponse = ValidateJoinLobby(name, password, client);
                        return NetworkCommands.MakeCommand(
                            joinResponse, 
                            _lobbyName, 
                            _maxPlayers.ToString());
                    }
                // Removed by connection, so the name in the request is not needed.
                case NetworkCommands.Requests.LEAVE_LOBBY:
                    {
                        RemovePlayerFromLobbyByClient(client);
                        Debug.Log("leaving lobby");
                        return NetworkCommands.Responses.LEAVE_LOBBY_SUCCESS;
                    }
                case NetworkCommands.Requests.GET_PLAYERS_IN_LOBBY:
                    {
                        return NetworkCommands.MakeCommand(
                            NetworkCommands.Responses.GET_PLAYERS_IN_LOBBY_SUCCESS,
                            GetPlayersInLobbyAsString()
                        );
                    }
                // bool.Parse accepts "true" or "false" in any letter case; other text throws and
                // ends as INVALID_COMMAND.
                case NetworkCommands.Requests.SET_READY_STATE:
                    {
                        string playerName = command[1];
                        string readiness = command[2];
                        var player = GetPlayerInLobbyByName(playerName);
                        if (player == null)
                        {
                            return NetworkCommands.MakeCommand(NetworkCommands.Responses.SET_READY_STATE_FAIL);
                        }
                        player.State = bool.Parse(readiness) ? Player.LobbyState.Ready : Player.LobbyState.NotReady;
                        return NetworkCommands.MakeCommand(NetworkCommands.Responses.SET_READY_STATE_SUCCESS);
                    }
                case NetworkCommands.Requests.GET_GAME_MAP:
                    {
                        string tag = _isMapPrepared ? 
                            NetworkCommands.Responses.GET_GAME_MAP_SUCCESS_PREPARED :
                            NetworkCommands.Responses.GET_GAME_MAP_SUCCESS_HOST;
                        return NetworkCommands.MakeCommand(tag, _mapPath);
                    }
                case NetworkCommands.Requests.LOADING_STARTED:
                    {
                        string playerName = command[1];
                        var player = GetPlayerInLobbyByName(playerName);
                        player.State = Player.LobbyState.Loading;
                        return NetworkCommands.MakeCommand(NetworkCommands.Responses.LOADING_STARTED_OK);
                    }
                case NetworkCommands.Requests.LOADING_FINISHED:
                    {
                        string playerName = command[1];
                        var player = GetPlayerInLobbyByName(playerName);
                        player.State = Player.LobbyState.Waiting;
                        return NetworkCommands.MakeCommand(NetworkCommands.Responses.LOADING_FINISHED_OK);
                    }
                case NetworkCommands.Requests.GAME_STARTED:
                    {
                        string playerName = command[1];
                        var player = GetPlayerInLobbyByName(playerName);
                        player.State = Player.LobbyState.Playing;
                        return NetworkCommands.MakeCommand(NetworkCommands.Responses.GAME_STARTED_OK);
                    }
                case NetworkCommands.Requests.GAME_PAUSED:
                    {
                        string playerName = command[1];
                        var player = GetPlayerInLobbyByName(playerName);
                        player.State = Player.LobbyState.Paused;
                        return NetworkCommands.MakeCommand(NetworkCommands.Responses.GAME_PAUSED_OK);
                    }
                case NetworkCommands.Requests.GAME_UNPAUSED:
                    {
                        string playerName = command[1];
                        var player = GetPlayerInLobbyByName(playerName);
                        player.State = Player.LobbyState.Playing;
                        return NetworkCommands.MakeCommand(NetworkCommands.Responses.GAME_UNPAUSED_OK);
                    }
                case NetworkCommands.Requests.GAME_FINISHED:
                    {
                        string playerName = command[1];
                        var player = GetPlayerInLobbyByName(playerName);
                        player.State = Player.LobbyState.Finished;
                        Debug.Log("game finished " + player.Name);
                        if (AreAllPlayersFinished())
                            EndGame();

                        return NetworkCommands.MakeCommand(NetworkCommands.Responses.GAME_FINISHED_OK);
                    }
                // Returns the queued command text itself as the response, without a tag of its
                // own; an empty queue makes Dequeue throw, answered as INVALID_COMMAND.
                case NetworkCommands.Requests.GET_COMMAND:
                    {
                        string playerName = command[1];
                        var player = GetPlayerInLobbyByName(playerName);
                        return _playerQueues[player].WaitingCommands.Dequeue();
                    }
                // Fields are name, time text and money; command[3] must parse as a float or the
                // request ends as INVALID_COMMAND.
                case NetworkCommands.Requests.SEND_STATE_DATA:
                    {
                        string playerName = command[1];
                        var player = GetPlayerInLobbyByName(playerName);
                        _playerStateDatas[player].Time = command[2];
                        _playerStateDatas[player].Money = float.Parse(command[3]);

                        return NetworkCommands.MakeCommand(NetworkCommands.Responses.SENDING_STATE_DATA_OK);
                    }
                // The echoed field is used by FileTransfer as the player name when it saves the
                // upload that follows this response.
                case NetworkCommands.Requests.SEND_LOG_DATA:
                    {
                        return NetworkCommands.MakeCommand(NetworkCommands.Responses.SENDING_LOG_DATA_OK, command[1]);
                    }
                case NetworkCommands.Requests.DISCONNECT:
                    {
                        RemovePlayerFromLobbyByClient(client);
                        if (_debugLogs)
                            Debug.Log(command[1] + " has disconnected");
                        return NetworkCommands.MakeCommand(NetworkCommands.Responses.DISCONNECT_OK);
                    }
                case NetworkCommands.Requests.SCENARIO_FINISHED:
                    {
                        return NetworkCommands.MakeCommand(NetworkCommands.Responses.SCENARIO_FINISHED_OK);
                    }
                default:
                    {
                        return NetworkCommands.MakeCommand(NetworkCommands.Responses.INVALID_COMMAND);
                    }
            }
        }

        /// <summary>
        /// Uses the same 4-byte length prefix as ReadRequest, with the bytes taken from
        /// Encoding.Default.
        /// </summary>
        private void SendResponse(ClientStream client, string response)
        {
            byte[] sendingBuffer = Encoding.Default.GetBytes(response);
            client.writer.Write(sendingBuffer.Length);
            client.writer.Write(sendingBuffer);
        }

        /// <summary>
        /// Reads back the tag of the response just sent: GGMSH streams the map file, SLDOK reads
        /// the client's upload, and any other tag transfers nothing.
        /// </summary>
        private void FileTransfer(ClientStream client, string response)
        {
            string[] command = NetworkCommands.ReadCommand(response);
            string Tag = command[0];

            switch (Tag)
            {
                case NetworkCommands.Responses.GET_GAME_MAP_SUCCESS_HOST:
                    {
                        SendFile(client, command[1]);
                        break;
                    }
                case NetworkCommands.Responses.SENDING_LOG_DATA_OK:
                    {
                        ReadLogData(client.reader, command[1]);
                        break;
                    }
            }
        }

        /// <summary>
        /// Sends the file as a length-prefixed block; on a read error the length 0 is sent, which
        /// the client cannot tell apart from an empty file.
        /// </summary>
        private void SendFile(ClientStream client, string path)
        {
            try
            {
                byte[] file = File.ReadAllBytes(path);
                client.writer.Write(file.Length);
                client.writer.Write(file);
            }
            catch (Exception e)
            {
                if (_debugLogs)
                    Debug.Log("Failed to send a file: " + e.Message);
                client.writer.Write(0);
            }
        }

        /// <summary>
        /// Reads one length-prefixed upload; Path.GetFileName keeps only the last part of the name,
        /// so "Player1" is saved as WorkshopLogs/Player1_workshop_logs.zip under
        /// persistentDataPath.
        /// </summary>
        private void ReadLogData(BinaryReader reader, string playerName)
        {
            int length = reader.ReadInt32();
            var bytes = reader.ReadBytes(length);

            if (!Directory.Exists(_logSaveDir))
            {
                Directory.CreateDirectory(_logSaveDir);
            }

            File.WriteAllBytes(_logSaveDir + "/" + Path.GetFileName(playerName) + "_workshop_logs.zip", bytes);

            ++_collectedLogs;

            if (_debugLogs)
                Debug.Log("saved logs at: " + _logSaveDir);
        }

        /// <summary>
        /// The tag is the text before the first ';'.
        /// </summary>
        private void LogCommunication(string request, string response)
        {
            string tag = request.Split(";")[0];
            if (!LOG_IGNORE.Contains(tag) && _debugLogs)
            {
                Debug.Log("Got request " + request);
                Debug.Log("Sent response: " + response);
            }
        }

        /// <summary>
        /// Starts a new accept only after the previous one has completed, so at most one is
        /// pending. The lock is held for a whole pass over the clients, so a new connection waits
        /// until the pass ends. Errors are logged and the loop continues; CleanUp runs once the
        /// loop exits.
        /// </summary>
        private void ListenThread()
        {
            IAsyncResult accepting = null;
            while (_lobbyOpen)
            {
                if (accepting == null || accepting.IsCompleted)
                    accepting = _listener.BeginAcceptTcpClient(new AsyncCallback(this.DoAcceptTcpClientCallback), _listener);

                try
                {
                    lock (_clients)
                    {
                        foreach (var client in _clients)
                        {
                            ListenRequest(client);
                        }
                    }
                    // Runs outside the lock because it changes only the player lists, not
                    // _clients.
                    RemoveDeadClients();
                    Thread.Sleep(5);
                }
                catch (Exception e)
                {
                    Debug.Log(e.Message);
                }
            }
            CleanUp();
        }

        /// <summary>
        /// Order matters: an unknown name answers PING_DISCONNECTED, then the host flag, then the
        /// lifetime is refreshed, then state orders come before queued items. For example, with the
        /// host in Wait and the player Ready, the answer is SLOAD until the client reports
        /// LOADING_STARTED and the player is no longer Ready.
        /// </summary>
        private string HandlePing(Player player)
        {
            if (player == null)
            {
                return NetworkCommands.MakeCommand(NetworkCommands.Responses.PING_DISCONNECTED);
            }
            // check for host disconnect
            if(_hostDisconnected)
            {
                return NetworkCommands.MakeCommand(NetworkCommands.Responses.PING_HOST_DISCONNECTED);
            }
            // restore players lifetime
            player.lifetime = MAX_LIFETIME;

            // during game data handling
            if (_state == WorkshopState.Wait && player.State == Player.LobbyState.Ready)
            {
                return NetworkCommands.MakeCommand(NetworkCommands.Responses.PING_START_LOADING);
            }
            if(_state == WorkshopState.Game && player.State == Player.LobbyState.Waiting)
            {
                return NetworkCommands.MakeCommand(NetworkCommands.Responses.PING_START_GAME);
            }
            if (_state == WorkshopState.Pause && player.State == Player.LobbyState.Playing)
            {
                return NetworkCommands.MakeCommand(NetworkCommands.Responses.PING_PAUSE);
            }
            if (_state == WorkshopState.Game && player.State == Player.LobbyState.Paused)
            {
                return NetworkCommands.MakeCommand(NetworkCommands.Responses.PING_UNPAUSE);
            }
            if (_state == WorkshopState.Finish && player.State == Player.LobbyState.Playing)
            {
                return NetworkCommands.MakeCommand(NetworkCommands.Responses.PING_END_GAME);
            }

            // queues checking
            if (_playerQueues[player].WaitingMessages.Count > 0)
            {
                return NetworkCommands.MakeCommand(
                    NetworkCommands.Responses.PING_MESSAGE, 
                    _playerQueues[player].WaitingMessages.Dequeue());
            }
            if (_playerQueues[player].WaitingCommands.Count > 0)
            {
                return NetworkCommands.MakeCommand(NetworkCommands.Responses.PING_COMMAND);
            }

            // nothing wrong
            return NetworkCommands.MakeCommand(NetworkCommands.Responses.PING_OK);
        }

        /// <summary>
        /// Runs on a thread-pool thread; once the lobby has closed it returns without calling
        /// EndAcceptTcpClient.
        /// </summary>
        private void DoAcceptTcpClientCallback(IAsyncResult ar)
        {
            if (!_lobbyOpen)
                return;     // the listener has stopped: the accepts still pending end here
            ClientStream newClient = new ClientStream(_listener.EndAcceptTcpClient(ar));

            if (_debugLogs)
                Debug.Log("New client!");

            lock (_clients)
                _clients.Add(newClient);
        }

        /// <summary>
        /// Two players give "Player1:Ready,Player2:NotReady": a comma follows each entry and the
        /// last one is removed; an empty lobby gives "".
        /// </summary>
        private string GetPlayersInLobbyAsString()
        {
            string result = "";
            foreach (Player player in _playersInLobby)
            {
                result += player.Name + ":" + player.State.ToString() + ",";
            }
            if (result.Length > 0)
                result = result.Remove(result.Length - 1);
            return result;
        }

        /// <summary>
        /// Returns the first player with the exact name, or null; ValidateJoinLobby keeps names
        /// unique.
        /// </summary>
        private Player GetPlayerInLobbyByName(string name)
        {
            foreach (Player player in _playersInLobby)
            {
                if (player.Name == name)
                    return player;
            }
            return null;
        }

        /// <summary>
        /// When any player uses this connection, assigns a new list without all players on it;
        /// otherwise the list is unchanged. Queues, state data and the player's State are left as
        /// they are.
        /// </summary>
        private void RemovePlayerFromLobbyByClient(ClientStream client)
        {
            for (int i = 0; i < _playersInLobby.Count; ++i)
            {
                if (_playersInLobby[i].Client == client)
                {
                    _playersInLobby = _playersInLobby.Where(player => player.Client != client).ToList();
                    break;
                }
            }
        }

        /// <summary>
        /// Reads lifetimes the main thread writes. Expired players are gathered first, then each is
        /// marked Disconnected, taken out of the lobby and added to a new copy of
        /// _disconnectedPlayers.
        /// </summary>
        private void RemoveDeadClients()
        {
            List<Player> playersToRemove = new();
            foreach (Player player in _playersInLobby)
            {
                if(player.lifetime<0f)
                {
                    playersToRemove.Add(player);
                }
            }
            foreach (Player player in playersToRemove)
            {
                player.State = Player.LobbyState.Disconnected;
                _playersInLobby = _playersInLobby.Where(inLobby => inLobby != player).ToList();
                _disconnectedPlayers = new List<Player>(_disconnectedPlayers) { player };
            }
        }

        /// <summary>
        /// Checks run in the order of the list and the first failure returns its tag; a duplicate
        /// name returns the same tag as a malformed one. With lobby password "abc", a wrong
        /// password gives WRONG_PASSWORD; in a lobby without password, any given password gives
        /// NO_PASSWORD.
        /// </summary>
        private string ValidateJoinLobby(string name, string password, ClientStream client)
        {
            /* CheckList:
		     * 1. Correctness of player name
		     * 2. Playing password checking
		     * 3. Is lobby full
             * 4. Is game started
             * 5. Names
		     */

            // 1. name check
            if(!Regex.Match(name, @"^[a-zA-Z0-9]{5,20}$").Success)
            {
                return NetworkCommands.Responses.JOIN_LOBBY_INVALID_NAME;
            }

            // 2. password
            if (password != _lobbyPassword)
            {
                if (_lobbyPassword.Length > 0)
                {
                    return NetworkCommands.Responses.JOIN_LOBBY_WRONG_PASSWORD;
                }
                return NetworkCommands.Responses.JOIN_LOBBY_NO_PASSWORD;
            }

            // 3. is full
            if (_playersInLobby.Count >= _maxPlayers)
            {
                return NetworkCommands.Responses.JOIN_LOBBY_FULL;
            }

            // 4. is game started
            if (_state != WorkshopState.Lobby)
            {
                return NetworkCommands.Responses.JOIN_LOBBY_GAME_STARTED;
            }

            // 5. name repeat
            foreach (Player player in _playersInLobby)
            {
                if (player.Name == name)
                {
                    return NetworkCommands.Responses.JOIN_LOBBY_INVALID_NAME;
                }
            }

            // everything is fine, join game
            Player newPlayer = new (client, name);
            _playersInLobby = new List<Player>(_playersInLobby) { newPlayer };
            _playerQueues[newPlayer] = new PlayerQueues();
            _playerStateDatas[newPlayer] = new PlayerStateData();
            return NetworkCommands.Responses.JOIN_LOBBY_SUCCESS;
        }

        /// <summary>
        /// Connecting a UDP socket sends nothing but binds it to the local address the OS would
        /// route from; that address is returned. Any failure becomes a general Exception with a
        /// fixed message.
        /// </summary>
        private IPAddress GetLocalIPAddress()
        {
            try
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))
                {
                    socket.Connect(_addressLookupHost, 65530);
                    IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                    return endPoint.Address;
                }
            }
            catch
            {
                throw new Exception("No network adapters with an IPv4 address in the system!");
            }
        }

        /// <summary>
        /// Only active TCP connections are checked; a port held only by a listening socket is not
        /// in this list and instead makes listener Start throw in StartHost.
        /// </summary>
        private bool IsPortAvailable(int port)
        {
            bool isAvailable = true;
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] activeTcpConnections = ipGlobalProperties.GetActiveTcpConnections();

            foreach (TcpConnectionInformation connection in activeTcpConnections)
            {
                if (connection.LocalEndPoint.Port == port)
                {
                    isAvailable = false;
                    break;
                }
            }

            return isAvailable;
        }

        /// <summary>
        /// Runs on the listen thread after its loop ends; each close has its own catch, so one
        /// failing connection does not keep the rest open.
        /// </summary>
        private void CleanUp()
        {
            foreach (var client in _clients)
            {
                try
                {
                    client.stream.Close();
                    client.client.Close();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            _clients.Clear();
            _listener?.Stop();
        }
    }
}
