/*
 * JoinLobby stops any earlier client thread, resets the fields and starts a new thread. That
 * thread connects, sends the join request and then loops: each turn it sends one queued request,
 * or else a ping once every PING_INTERVAL, or else it sleeps. Ping answers move _state through the
 * game's phases and may pull a map, a command or a message from the host. The Send methods only
 * queue requests, and callbacks, the lobby list and the map reach the game when Update drains
 * _mainThreadActions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Taldatec.CoAdapt.Saver;
using UnityEngine;
using LobbyState = Taldatec.CoAdapt.Workshop.Host.Player.LobbyState;

namespace Taldatec.CoAdapt.Workshop
{
    /// <summary>
    /// A player's side of a workshop: joins a Host's lobby and follows it through loading, the game, pauses and the end,
    /// speaking NetworkCommands on a thread of its own. What the game must see reaches it from Update on the main thread.
    /// </summary>
    public class Client : MonoBehaviour
    {
        /// <summary>
        /// The main thread replaces this list as a whole, so a reference taken earlier keeps the
        /// old players.
        /// </summary>
        public List<LobbyPlayer> PlayersInLobby { get { return _playersInLobby; } }
        public GameLoader.SaveFile MapFromHost { get { return _mapFromHost; } }
        /// <summary>
        /// Becomes true only after Update has run the action queued by LoadMap, and JoinLobby
        /// clears it again.
        /// </summary>
        public bool MapFromHostLoaded { get { return _mapFromHost != null; } }
        // Joined, NotReady/Ready in the lobby; Loading once the host starts loading; Waiting after loading; Playing, Paused, Finished
        public LobbyState State { get { return _state; } }

        private const int PING_INTERVAL = 500;      // ms; the host drops a player that has not pinged for 8 s
        private const int TIMEOUT = 8000;           // ms to wait for the host to connect or answer

        private readonly object _lock = new object();
        private Thread _clientThread;
        /// <summary>
        /// The client thread reads this on each turn; clearing it ends the loop after the current
        /// exchange, which then says goodbye to the host.
        /// </summary>
        private volatile bool _running;
        /// <summary>
        /// Written on the client thread and read by the main thread through IsConnected,
        /// IsPausedByHost and IsWaiting.
        /// </summary>
        private volatile LobbyState _state = LobbyState.Disconnected;
        private Host.ClientStream _stream;

        private string _address;
        private int _port;
        private string _playerName;
        private string _password;
        /// <summary>
        /// Set on the main thread before the log request is queued, and read by ZipLogs on the
        /// client thread.
        /// </summary>
        private string _logsPath;
        private Host.Callback _joinCallback;
        private Host.Callback _commandCallback;
        private Host.Callback _endGameCallback;
        private List<LobbyPlayer> _playersInLobby = new List<LobbyPlayer>();
        private GameLoader.SaveFile _mapFromHost;

        // Shared with the client thread, under _lock
        private Queue<string[]> _requests = new Queue<string[]>();
        private Queue<string> _messages = new Queue<string>();
        private Queue<Action> _mainThreadActions = new Queue<Action>();

        public class LobbyPlayer
        {
            public string name;
            public string state;
        }

        private void Update()
        {
            Action[] actions;
            lock (_lock)
            {
                // Copying and clearing under the lock, then running the actions outside it, keeps
                // the client thread from waiting on game callbacks. Actions queued while these run
                // wait for the next frame.
                actions = _mainThreadActions.ToArray();
                _mainThreadActions.Clear();
            }
            foreach (Action action in actions)
            {
                action();
            }
        }

        private void OnDestroy()
        {
            // The thread is not joined here; it stops after its current exchange, or when a read
            // times out.
            _running = false;
        }

        /// <summary>Joins the lobby of the host at address:port; the callback gets the host's answer tag (JLS on success) or HU.</summary>
        public void JoinLobby(string address, int port, string playerName, string password, Host.Callback callback)
        {
            _running = false;
            // Waits for the previous thread so that two threads never use these fields at once.
            // The main thread can block here for up to TIMEOUT per pending read.
            _clientThread?.Join();

            _address = address;
            _port = port;
            _playerName = playerName;
            _password = password;
            _joinCallback = callback;
            _mapFromHost = null;
            _playersInLobby = new List<LobbyPlayer>();
            // Disconnected is what the catch block tests to tell a failed connect or join from a
            // later failure.
            _state = LobbyState.Disconnected;
            lock (_lock)
            {
                // Requests queued before this join are dropped, not sent to the new host.
                _requests.Clear();
                _messages.Clear();
                _mainThreadActions.Clear();
            }

            _running = true;
            // A background thread does not keep the process alive on exit.
            _clientThread = new Thread(new ThreadStart(this.ClientThread)) { IsBackground = true };
            _clientThread.Start();
        }

        /// <summary>Leaves the lobby (or the game) and closes the connection.</summary>
        public void LeaveLobby()
        {
            // The thread then sends LEAVE_LOBBY while in the lobby, or DISCONNECT otherwise, and
            // closes the socket.
            _running = false;
        }

        public void SendReadyStateRequest(bool ready)
        {
            // The flag travels as "True" or "False" in request[2], and HandleAnswer parses it back
            // only once the host confirms.
            AddRequest(NetworkCommands.Requests.SET_READY_STATE, _playerName, ready.ToString());
        }

        /// <summary>Tells the host that the game scene has loaded the map; the client then waits for the host to start.</summary>
        public void SendLoadingFinishedRequest()
        {
            AddRequest(NetworkCommands.Requests.LOADING_FINISHED, _playerName);
        }

        public void SendStateDataRequest(DateTime time, float money)
        {
            AddRequest(NetworkCommands.Requests.SEND_STATE_DATA, _playerName, time.ToString("dd.MM.yyyy"), money.ToString());
        }

        public void SendLogsRequest()
        {
            // The path must be set before queuing, because the client thread zips this folder when
            // the request's answer arrives.
            _logsPath = Application.persistentDataPath + "/Logs";
            AddRequest(NetworkCommands.Requests.SEND_LOG_DATA, _playerName);
        }

        public void SendScenarioFinishedRequest()
        {
            AddRequest(NetworkCommands.Requests.SCENARIO_FINISHED, _playerName);
        }

        public void SetCommandCallback(Host.Callback callback)
        {
            _commandCallback = callback;
        }

        public void SetEndGameCallback(Host.Callback callback)
        {
            _endGameCallback = callback;
        }

        public bool TryGetMessage(out string message)
        {
            lock (_lock)
                return _messages.TryDequeue(out message);
        }

        public bool IsConnected()
        {
            // A refused join counts as not connected, so the loop never starts for it.
            return _state != LobbyState.Disconnected && _state != LobbyState.JoinFailed;
        }

        public bool IsPausedByHost()
        {
            return _state == LobbyState.Paused;
        }

        public bool IsWaiting()
        {
            return _state == LobbyState.Loading || _state == LobbyState.Waiting;
        }

        private bool IsInLobby()
        {
            return _state == LobbyState.Joined || _state == LobbyState.NotReady || _state == LobbyState.Ready;
        }

        private void AddRequest(params string[] request)
        {
            lock (_lock)
                _requests.Enqueue(request);
        }

        private void OnMainThread(Action action)
        {
            lock (_lock)
                _mainThreadActions.Enqueue(action);
        }

        private void ClientThread()
        {
            // ReceiveTimeout makes any read that waits longer than TIMEOUT throw, which ends the
            // thread through the catch block.
            TcpClient tcpClient = new TcpClient { ReceiveTimeout = TIMEOUT };
            try
            {
                // A connect that takes too long throws while _state is still Disconnected, so the
                // join callback gets HOST_UNAVAILABLE.
                if (!tcpClient.ConnectAsync(_address, _port).Wait(TIMEOUT))
                    throw new TimeoutException();
                _stream = new Host.ClientStream(tcpClient);
                string joinResponse = NetworkCommands.ReadCommand(Request(NetworkCommands.Requests.JOIN_LOBBY, _playerName, _password))[0];
                // Any answer tag other than JOIN_LOBBY_SUCCESS marks the join as failed, and the
                // loop below then does not run.
                _state = joinResponse == NetworkCommands.Responses.JOIN_LOBBY_SUCCESS ? LobbyState.Joined : LobbyState.JoinFailed;
                OnMainThread(() => _joinCallback?.Invoke(joinResponse));

                // Starting at 0 makes the first idle turn ping at once.
                long nextPing = 0;
                // Ends when LeaveLobby, JoinLobby or OnDestroy clears _running, or when a ping
                // answer sets _state to Disconnected.
                while (_running && IsConnected())
                {
                    string[] request = null;
                    lock (_lock)
                    {
                        // Only one request is taken per turn, and a ping is sent only on turns
                        // when the queue is empty.
                        if (_requests.Count > 0)
                            request = _requests.Dequeue();
                    }
                    if (request != null)
                    {
                        HandleAnswer(request, Request(request));
                    }
                    else if (Environment.TickCount64 >= nextPing)
                    {
                        nextPing = Environment.TickCount64 + PING_INTERVAL;
                        Ping();
                    }
                    else
                    {
                        // A short sleep on idle turns keeps the loop from spinning between pings.
                        Thread.Sleep(5);
                    }
                }
                // When the host has already dropped the player, no goodbye is sent.
                if (IsConnected())
                {
                    Request(IsInLobby() ? NetworkCommands.Requests.LEAVE_LOBBY : NetworkCommands.Requests.DISCONNECT, _playerName);
                }
            }
            catch (Exception e)
            {
                // This is reached with _state still Disconnected only when the connect or the join
                // exchange failed; later failures only log and end the thread.
                if (_state == LobbyState.Disconnected)
                    OnMainThread(() => _joinCallback?.Invoke(NetworkCommands.Responses.HOST_UNAVAILABLE));
                Debug.Log(e.Message);
            }
            finally
            {
                tcpClient.Close();
                // JoinFailed is kept so that State still shows the refusal after the thread ends.
                if (_state != LobbyState.JoinFailed)
                    _state = LobbyState.Disconnected;
            }
        }

        private string Request(params string[] request)
        {
            // Each frame is a 4-byte length followed by that many UTF-8 bytes; a 10-byte command
            // goes out as the int 10 and then 10 bytes. The answer is read back in the same frame
            // form.
            byte[] bytes = Encoding.UTF8.GetBytes(NetworkCommands.MakeCommand(request));
            _stream.writer.Write(bytes.Length);
            _stream.writer.Write(bytes);
            return Encoding.UTF8.GetString(ReadData());
        }

        private byte[] ReadData()
        {
            int length = _stream.reader.ReadInt32();
            return _stream.reader.ReadBytes(length);
        }

        private void HandleAnswer(string[] request, string answer)
        {
            // Only these three requests need follow-up; the answers to the others are dropped.
            switch (request[0])
            {
                case NetworkCommands.Requests.SET_READY_STATE:
                    if (answer == NetworkCommands.Responses.SET_READY_STATE_SUCCESS)
                        _state = bool.Parse(request[2]) ? LobbyState.Ready : LobbyState.NotReady;
                    break;
                case NetworkCommands.Requests.LOADING_FINISHED:
                    // Set whatever the host answered.
                    _state = LobbyState.Waiting;
                    break;
                case NetworkCommands.Requests.SEND_LOG_DATA:
                    byte[] logs = ZipLogs();
                    // The zipped logs follow the host's answer as one more length-prefixed frame,
                    // and no answer is read for them.
                    _stream.writer.Write(logs.Length);
                    _stream.writer.Write(logs);
                    break;
            }
        }

        private void Ping()
        {
            string answer = Request(NetworkCommands.Requests.PING, _playerName);
            string tag = NetworkCommands.ReadCommand(answer)[0];
            switch (tag)
            {
                case NetworkCommands.Responses.PING_START_LOADING:
                    // The start is acknowledged before the state changes and the map is requested.
                    Request(NetworkCommands.Requests.LOADING_STARTED, _playerName);
                    _state = LobbyState.Loading;
                    LoadMap(NetworkCommands.ReadCommand(Request(NetworkCommands.Requests.GET_GAME_MAP)));
                    break;
                case NetworkCommands.Responses.PING_START_GAME:
                    Request(NetworkCommands.Requests.GAME_STARTED, _playerName);
                    _state = LobbyState.Playing;
                    break;
                case NetworkCommands.Responses.PING_PAUSE:
                    Request(NetworkCommands.Requests.GAME_PAUSED, _playerName);
                    _state = LobbyState.Paused;
                    break;
                case NetworkCommands.Responses.PING_UNPAUSE:
                    Request(NetworkCommands.Requests.GAME_UNPAUSED, _playerName);
                    _state = LobbyState.Playing;
                    break;
                case NetworkCommands.Responses.PING_END_GAME:
                    // The host's whole answer to GAME_FINISHED is handed to the end-game callback.
                    string finished = Request(NetworkCommands.Requests.GAME_FINISHED, _playerName);
                    _state = LobbyState.Finished;
                    OnMainThread(() => _endGameCallback?.Invoke(finished));
                    break;
                case NetworkCommands.Responses.PING_MESSAGE:
                    lock (_lock)
                        _messages.Enqueue(answer.Substring(tag.Length + 1));
                    break;
                case NetworkCommands.Responses.PING_COMMAND:
                    string command = Request(NetworkCommands.Requests.GET_COMMAND, _playerName);
                    OnMainThread(() => _commandCallback?.Invoke(command));
                    break;
                case NetworkCommands.Responses.PING_DISCONNECTED:
                case NetworkCommands.Responses.PING_HOST_DISCONNECTED:
                    // The loop then ends without a goodbye, because IsConnected is false.
                    _state = LobbyState.Disconnected;
                    break;
            }

            if (IsInLobby())
            {
                // While in the lobby, the player list is refreshed after each ping; field 1 of the
                // answer holds it.
                ReadPlayers(NetworkCommands.ReadCommand(Request(NetworkCommands.Requests.GET_PLAYERS_IN_LOBBY))[1]);
            }
        }

        // The host names a prepared map (every player has it) or sends its own map after the answer
        private void LoadMap(string[] answer)
        {
            // A prepared map is read from the local path named in field 1; otherwise the map's
            // bytes arrive as the next frame.
            byte[] map = answer[0] == NetworkCommands.Responses.GET_GAME_MAP_SUCCESS_PREPARED ? File.ReadAllBytes(answer[1]) : ReadData();
            // An empty map leaves MapFromHost null, so MapFromHostLoaded stays false.
            if (map.Length > 0)
                OnMainThread(() => _mapFromHost = new GameLoader.SaveFile(map));
        }

        // "name:State,name:State"
        private void ReadPlayers(string players)
        {
            List<LobbyPlayer> result = new List<LobbyPlayer>();
            // "a:Ready,b:NotReady" gives two players; a trailing comma adds no empty entry.
            foreach (string player in players.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = player.Split(':');
                result.Add(new LobbyPlayer { name = parts[0], state = parts[1] });
            }
            OnMainThread(() => _playersInLobby = result);
        }

        private byte[] ZipLogs()
        {
            using (MemoryStream zip = new MemoryStream())
            {
                // Without a logs folder, an empty archive is still produced, so the host always
                // receives a zip and not zero bytes.
                if (Directory.Exists(_logsPath))
                    ZipFile.CreateFromDirectory(_logsPath, zip);
                else
                    new ZipArchive(zip, ZipArchiveMode.Create, true).Dispose();
                return zip.ToArray();
            }
        }
    }
}
