// Stand-in for Photon Unity Networking (PUN classic), the client side: only the members the game
// calls. It talks over TCP to the stand-in server in stubs/PhotonServer, at the address and port
// of PhotonServerSettings (this machine; PHOTON_PORT sets the port). Requests wait for the
// server's answer; changes of the connection state, callbacks and news from the server are handed
// on at the start of a frame, callbacks by name to every live behaviour, and are held back while
// isMessageQueueRunning is false.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Photon
{
    /// <summary>
    /// PUN's Photon.MonoBehaviour adds members such as photonView; this one adds nothing to
    /// UnityEngine.MonoBehaviour.
    /// </summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour { }
}

namespace ExitGames.Client.Photon
{
    /// <summary>A missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }
}

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }
public enum CloudRegionCode { eu, us, asia, jp, au, none }

public class ServerSettings
{
    public string ServerAddress = "127.0.0.1";
    public int ServerPort = int.TryParse(Environment.GetEnvironmentVariable("PHOTON_PORT"), out int port) ? port : 5055;
    public CloudRegionCode PreferredRegion;
}

public class TypedLobby { }

public class RoomOptions
{
    public bool cleanupCacheOnLeave, isOpen = true, isVisible = true;
    public byte maxPlayers;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

public class RoomInfo
{
    public string name;
    public int maxPlayers;
    public virtual int playerCount { get; set; }
    public Hashtable customProperties = new Hashtable();
}

public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    public override int playerCount => players.Count;
}

public class PhotonPlayer
{
    public int ID;
    public string name = string.Empty;
    public bool isLocal;
    public Hashtable customProperties = new Hashtable();

    /// <summary>Merges the properties; the local player's reach the others in the room.</summary>
    public void SetCustomProperties(Hashtable properties)
    {
        foreach (KeyValuePair<object, object> p in properties) customProperties[p.Key] = p.Value;
        if (isLocal && PhotonNetwork.connected) PhotonNetwork.Request("props", properties);
    }
}

public static class PhotonNetwork
{
    public static ServerSettings PhotonServerSettings = new ServerSettings();
    public static bool isMessageQueueRunning = true;
    public static readonly PhotonPlayer player = new PhotonPlayer { isLocal = true };
    public static Room room;
    static volatile ConnectionState state;
    static TcpClient client;
    static BinaryWriter writer;
    static BlockingCollection<object[]> replies;
    static readonly ConcurrentQueue<Action> incoming = new ConcurrentQueue<Action>();

    static PhotonNetwork()
    {
        Engine.BeforeFrame += () =>
        {
            while (isMessageQueueRunning && incoming.TryDequeue(out Action message)) message();
        };
    }

    public static ConnectionState connectionState => state;
    public static bool connected => state == ConnectionState.Connected;
    public static string playerName { get => player.name; set => player.name = value; }
    public static PhotonPlayer[] playerList => room == null ? new[] { player } : room.players.ToArray();
    public static int countOfPlayers => (int)Lobby()[1];
    public static int countOfRooms => (int)Lobby()[2];
    public static int countOfPlayersInRooms => (int)Lobby()[3];

    static void Callback(string method) => incoming.Enqueue(() => Engine.Broadcast(method));

    /// <summary>Connects to the server and joins the lobby.</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        try
        {
            // In PUN, connecting runs in the background and this call returns at once. Here it
            // waits, up to ten seconds, for the server's hello answer before returning.
            TcpClient c = new TcpClient(PhotonServerSettings.ServerAddress, PhotonServerSettings.ServerPort) { NoDelay = true };
            NetworkStream stream = c.GetStream();
            stream.WriteByte(0xF3);
            client = c;
            writer = new BinaryWriter(stream);
            replies = new BlockingCollection<object[]>();
            BinaryReader reader = new BinaryReader(stream);
            new Thread(() => Receive(c, reader, replies)) { IsBackground = true }.Start();
            state = ConnectionState.Connecting;
            player.ID = (int)Request("hello")[1];
            incoming.Enqueue(() =>
            {
                state = ConnectionState.Connected;
                Engine.Broadcast("OnJoinedLobby");
            });
            return true;
        }
        catch (Exception)
        {
            Disconnect();
            Callback("OnFailedToConnectToPhoton");
            return false;
        }
    }

    static void Receive(TcpClient c, BinaryReader reader, BlockingCollection<object[]> answers)
    {
        try
        {
            while (true)
            {
                object[] message = (object[])Wire.Read(reader);
                if ((string)message[0] == "reply") answers.Add(message);
                else incoming.Enqueue(() => { if (c == client) News(message); });
            }
        }
        catch (Exception)
        {
            answers.CompleteAdding();
            if (c != client) return;
            state = ConnectionState.Disconnected;
            incoming.Enqueue(() =>
            {
                if (c != client) return;
                Disconnect();
                Engine.Broadcast("OnDisconnectedFromPhoton");
            });
        }
    }

    static void News(object[] message)
    {
        PhotonPlayer other = room?.players.FirstOrDefault(p => p.ID == (int)message[1]);
        switch ((string)message[0])
        {
            case "joined":
                room?.players.Add(new PhotonPlayer { ID = (int)message[1], name = (string)message[2], customProperties = (Hashtable)message[3] });
                break;
            case "left":
                room?.players.Remove(other);
                break;
            case "props":
                other?.SetCustomProperties((Hashtable)message[2]);
                break;
        }
    }

    internal static object[] Request(params object[] message)
    {
        lock (replies)
        {
            Wire.Send(writer, message);
            if (!replies.TryTake(out object[] reply, 10000)) throw new IOException("The server did not answer");
            return reply;
        }
    }

    static object[] Lobby() => connected ? Request("lobby") : new object[] { "reply", 0, 0, 0, new object[0] };

    /// <summary>Closes the connection; what it had not handed on yet is dropped.</summary>
    public static void Disconnect()
    {
        TcpClient c = client;
        client = null;
        room = null;
        incoming.Clear();
        if (c == null) return;
        state = ConnectionState.Disconnecting;
        c.Close();
        incoming.Enqueue(() => state = ConnectionState.Disconnected);
    }

    /// <summary>A measured round trip to the server, in milliseconds.</summary>
    public static int GetPing()
    {
        // PUN returns the connection's averaged round-trip time. This sends one request and times
        // that single round trip, and gives -1 when not connected.
        if (!connected) return -1;
        Stopwatch watch = Stopwatch.StartNew();
        Request("ping");
        return (int)watch.ElapsedMilliseconds;
    }

    public static RoomInfo[] GetRoomList() =>
        ((object[])Lobby()[4]).Cast<object[]>().Select(r => new RoomInfo { name = (string)r[0], maxPlayers = (int)r[1], playerCount = (int)r[2], customProperties = (Hashtable)r[3] }).ToArray();

    /// <summary>Joins the room of that name, or creates it with the options when there is none.</summary>
    public static bool JoinOrCreateRoom(string roomName, RoomOptions options, TypedLobby typedLobby)
    {
        // PUN only sends the request and reports the outcome later through callbacks. Here the
        // answer is awaited, the room is filled at once, and false is returned on failure.
        object[] reply = Request("join", roomName, player.name, (int)options.maxPlayers, options.isOpen, options.isVisible, options.customRoomProperties, options.customRoomPropertiesForLobby);
        if (!(bool)reply[1])
        {
            Callback("OnPhotonJoinRoomFailed");
            return false;
        }
        room = new Room { name = roomName, maxPlayers = (int)reply[2], customProperties = (Hashtable)reply[3] };
        foreach (object[] p in ((object[])reply[4]).Cast<object[]>())
            room.players.Add((int)p[0] == player.ID ? player : new PhotonPlayer { ID = (int)p[0], name = (string)p[1], customProperties = (Hashtable)p[2] });
        Callback("OnJoinedRoom");
        return true;
    }

    public static bool LeaveRoom()
    {
        // In PUN, OnLeftRoom follows once the leave completes. Here the room is dropped at once
        // and OnLeftRoom is queued for the next frame.
        Request("leave");
        room = null;
        Callback("OnLeftRoom");
        return true;
    }
}
