/*
 * Builds and splits the text commands exchanged with clients. A command is fields joined by ';':
 * field 0 is a short tag from Requests or Responses and the rest are its arguments. MakeCommand
 * and ReadCommand reverse each other as long as no field contains ';'.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Taldatec.CoAdapt.Workshop
{
    public static class NetworkCommands
    {
        /// <summary>
        /// A part containing ';' is only warned about and still joined, so it splits into extra
        /// fields on reading. For example ("JLS", "Lobby1", "4") gives "JLS;Lobby1;4", a single
        /// part gives that part, and no parts give "".
        /// </summary>
        public static string MakeCommand(params string[] parts)
        {
            foreach (var part in parts)
            {
                if (part.Contains(";"))
                {
                    Debug.LogWarning("Network command part contains ; which may lead to unexpected behaviour!");
                }
            }
            string result = "";
            for (int i = 0; i < parts.Length - 1; ++i)
            {
                result+= parts[i];
                result+= ";";
            }
            if (parts.Length > 0)
            {
                result += parts[parts.Length - 1];
            }
            return result;
        }

        /// <summary>
        /// Split keeps empty fields, so "SRS;;true" yields three fields with an empty middle one;
        /// text without ';' yields a one-element array.
        /// </summary>
        public static string[] ReadCommand(string command)
        {
            return command.Split(";");
        }

        /// <summary>
        /// Tags that clients send as field 0; HandleRequest switches on them, so each value must be
        /// distinct.
        /// </summary>
        public static class Requests
        {
            public const string PING = "P";
            public const string JOIN_LOBBY = "JL";
            public const string LEAVE_LOBBY = "LL";
            public const string GET_PLAYERS_IN_LOBBY = "GPL";
            public const string SET_READY_STATE = "SRS";
            public const string GET_GAME_MAP = "GGM";
            public const string LOADING_STARTED = "LS";
            public const string LOADING_FINISHED = "LF";
            public const string GAME_STARTED = "GS";
            public const string GAME_FINISHED = "GF";
            public const string GAME_PAUSED = "GP";
            public const string GAME_UNPAUSED = "GUP";
            public const string GET_COMMAND = "GC";
            public const string SEND_STATE_DATA = "SSD";
            public const string SEND_LOG_DATA = "SLD";
            public const string DISCONNECT = "DIS";
            public const string SCENARIO_FINISHED = "SF";
        }
        /// <summary>
        /// Tags the host answers with. The CREATE_LOBBY values go only to the StartHost callback,
        /// the PING values answer PING, and GGMSH and SLDOK make FileTransfer move extra bytes
        /// after the response, so changing them changes what follows on the stream.
        /// </summary>
        public static class Responses
        {
            public const string INVALID_COMMAND = "IC";
            public const string HOST_UNAVAILABLE = "HU";
            public const string TIMED_OUT = "TO";
            public const string CONNECT_SUCCESS = "CS";

            public const string CREATE_LOBBY_SUCCESS = "CLS";
            public const string CREATE_LOBBY_FAIL = "CLF";
            public const string CREATE_LOBBY_INVALID_NAME = "CLIN";
            public const string CREATE_LOBBY_INVALID_PASSWORD = "CLIP";
            public const string CREATE_LOBBY_INVALID_MAXPLAYERS = "CLIM";
            public const string CREATE_LOBBY_PORT_NOT_AVAILABLE = "CLPNA";


            public const string PING_OK = "OK";
            public const string PING_DISCONNECTED = "DISC";
            public const string PING_START_LOADING = "SLOAD";
            public const string PING_START_GAME = "START";
            public const string PING_PAUSE = "PAUSE";
            public const string PING_UNPAUSE = "UNP";
            public const string PING_END_GAME = "END";
            public const string PING_MESSAGE = "MESS";
            public const string PING_COMMAND = "COM";
            public const string PING_HOST_DISCONNECTED = "PHD";


            public const string JOIN_LOBBY_SUCCESS = "JLS";
            public const string JOIN_LOBBY_NO_PASSWORD = "JLNP";
            public const string JOIN_LOBBY_WRONG_PASSWORD = "JLWP";
            public const string JOIN_LOBBY_INVALID_NAME = "JLIN";
            public const string JOIN_LOBBY_FULL = "JLF";
            public const string JOIN_LOBBY_GAME_STARTED = "JLGS";

            public const string LEAVE_LOBBY_SUCCESS = "LLS";

            public const string GET_PLAYERS_IN_LOBBY_SUCCESS = "GPLS";

            public const string SET_READY_STATE_SUCCESS = "SRSS";
            public const string SET_READY_STATE_FAIL = "SRSF";

            public const string GET_GAME_MAP_SUCCESS_PREPARED = "GGMSP";
            public const string GET_GAME_MAP_SUCCESS_HOST = "GGMSH";

            public const string LOADING_STARTED_OK = "LSOK";

            public const string LOADING_FINISHED_OK = "LFOK";

            public const string GAME_STARTED_OK = "GSOK";

            public const string GAME_FINISHED_OK = "GFOK";

            public const string GAME_PAUSED_OK = "GPOK";

            public const string GAME_UNPAUSED_OK = "GPUOK";

            /// <summary>
            /// Tag of a queued command rather than of a reply; it reaches the client as the
            /// response to GET_COMMAND.
            /// </summary>
            public const string GET_COMMAND_MONEY = "GCM";

            public const string SENDING_STATE_DATA_OK = "SSDOK";

            public const string SENDING_LOG_DATA_OK = "SLDOK";

            public const string DISCONNECT_OK = "DISOK";

            public const string SCENARIO_FINISHED_OK = "SFOK";
        }
    }

}
