// Stand-in for the Player.IO client library: authentication, rooms, connections and messages, joined to the in-process GameServer (nothing is dialled).
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;

namespace PlayerIOClient
{
    public delegate void Callback();
    public delegate void Callback<T>(T value);
    public delegate void MessageReceivedEventHandler(object sender, Message e);
    public delegate void DisconnectEventHandler(object sender, string message);

    public static class PlayerIO
    {
        /// <summary>
        /// Only the userId argument is read, and only for the log: gameId, connectionId and the
        /// segments are ignored and nothing is checked, whereas Player.IO sends them to its web
        /// service to authenticate.
        /// </summary>
        public static void Authenticate(string gameId, string connectionId, Dictionary<string, string> authenticationArguments, string[] playerInsightSegments,
            Callback<Client> successCallback, Callback<PlayerIOError> errorCallback)
        {
            string userId = null;
            if (authenticationArguments != null) authenticationArguments.TryGetValue("userId", out userId);
            Debug.Log("PlayerIO.Authenticate " + gameId + " " + connectionId + " userId=" + userId);
            if (Server.RefuseConnections) Later(errorCallback, new PlayerIOError("Unable to connect to the server"));
            else Later(successCallback, new Client());
        }

        // Every callback reaches the game on the main thread in a later frame.
        internal static void Later<T>(Callback<T> callback, T value)
        {
            if (callback != null) EngineHost.Post(() => callback(value));
        }
    }

    // What error callbacks get, and what a missing BigDB property throws.
    public class PlayerIOError : Exception
    {
        public PlayerIOError(string message) : base(message) { }
        public override string ToString() { return "PlayerIOError: " + Message; }
    }

    public class ServerEndpoint
    {
        /// <summary>
        /// The address and port are dropped here, while Player.IO's ServerEndpoint keeps them.
        /// </summary>
        public ServerEndpoint(string address, int port) { }
    }

    public class Client
    {
        public Multiplayer Multiplayer { get; private set; }
        public BigDB BigDB { get; private set; }
        public Notifications Notifications { get; private set; }
        public PlayerInsight PlayerInsight { get; private set; }

        internal Client()
        {
            Multiplayer = new Multiplayer();
            BigDB = new BigDB();
            Notifications = new Notifications();
            PlayerInsight = new PlayerInsight();
        }
    }

    public class Multiplayer
    {
        // Kept as set; rooms are always the in-process server's.
        public ServerEndpoint DevelopmentServer { get; set; }

        /// <summary>
        /// roomId, visible, roomData and joinData are ignored, since the room comes from
        /// Server.Join by room type alone, whereas Player.IO creates or joins the room with the
        /// given id.
        /// </summary>
        public void CreateJoinRoom(string roomId, string roomType, bool visible, Dictionary<string, string> roomData, Dictionary<string, string> joinData,
            Callback<Connection> successCallback, Callback<PlayerIOError> errorCallback)
        {
            var connection = new Connection();
            Room room = Server.Join(roomType, connection.Deliver, connection.Dropped);
            if (room == null)
            {
                Debug.Log("PlayerIO.CreateJoinRoom " + roomType + " failed");
                PlayerIO.Later(errorCallback, new PlayerIOError(Server.RefuseConnections ? "Unable to connect to the server" : "Unknown room type " + roomType));
                return;
            }
            connection.Open(room);
            PlayerIO.Later(successCallback, connection);
        }
    }

    public class Connection
    {
        Room room;
        public bool Connected { get; private set; }
        public event MessageReceivedEventHandler OnMessage;
        public event DisconnectEventHandler OnDisconnect;

        internal void Open(Room joined)
        {
            room = joined;
            Connected = true;
        }

        public void Send(Message message)
        {
            if (!Connected) { Debug.LogWarning("Connection.Send " + message.Type + ": not connected"); return; }
            room.Receive(message.Type, message.Values.ToArray());
        }

        // Closes the connection; OnDisconnect follows, as with Player.IO.
        public void Disconnect()
        {
            if (!Connected) return;
            room.Leave();
            Dropped("Disconnected");
        }

        internal void Deliver(string type, object[] values)
        {
            Message message = Message.Create(type, values);
            EngineHost.Post(() => { if (Connected && OnMessage != null) OnMessage(this, message); });
        }

        internal void Dropped(string reason)
        {
            Connected = false;
            EngineHost.Post(() => { if (OnDisconnect != null) OnDisconnect(this, reason); });
        }
    }

    public class Message
    {
        internal readonly List<object> Values = new List<object>();
        public string Type { get; private set; }
        public uint Count { get { return (uint)Values.Count; } }

        public static Message Create(string type, params object[] parameters)
        {
            var message = new Message { Type = type };
            message.Add(parameters);
            return message;
        }

        // Player.IO carries strings, ints, uints, longs, ulongs, floats, doubles, bools and byte arrays.
        public void Add(params object[] parameters)
        {
            foreach (object value in parameters)
            {
                if (!(value is string || value is int || value is uint || value is long || value is ulong || value is float || value is double || value is bool || value is byte[]))
                    throw new ArgumentException("Message.Add: unsupported value " + (value == null ? "null" : value.GetType().Name));
                Values.Add(value);
            }
        }

        public string GetString(uint index) { return Get<string>(index); }
        public int GetInt(uint index) { return Get<int>(index); }
        public float GetFloat(uint index) { return Get<float>(index); }
        public bool GetBoolean(uint index) { return Get<bool>(index); }

        // As Player.IO, a value is read back only as the type it was added with.
        T Get<T>(uint index)
        {
            object value = Values[(int)index];
            if (value is T) return (T)value;
            throw new InvalidCastException("Message " + Type + "[" + index + "] is " + value.GetType().Name + ", not " + typeof(T).Name);
        }

        public override string ToString()
        {
            return Type + "(" + string.Join(", ", Values.Select(v => v.ToString())) + ")";
        }
    }

    public class Notifications
    {
        public void RegisterEndpoint(string endpointType, string identifier, Dictionary<string, string> configuration, bool enabled,
            Callback successCallback, Callback<PlayerIOError> errorCallback)
        {
            Debug.Log("PlayerIO.Notifications.RegisterEndpoint " + endpointType + " " + identifier + " enabled=" + enabled);
            // This always succeeds without contacting anything, whereas Player.IO registers the
            // endpoint with its notification service.
            if (successCallback != null) EngineHost.Post(() => successCallback());
        }
    }

    public class PlayerInsight
    {
        public void TrackEvent(string eventType, int value, Callback successCallback)
        {
            Debug.Log("PlayerIO.PlayerInsight.TrackEvent " + eventType + " " + value);
            // The event is only logged, never sent to Player.IO's analytics.
            if (successCallback != null) EngineHost.Post(() => successCallback());
        }
    }
}
