// Stand-in server for two hosts the game reaches over the network, listening on loopback:
// - Photon's cloud: the lobby and the rooms of every connected client (the client side is
//   stubs/Photon/PhotonNetwork.cs), with the room rules the game relies on.
// - The game's web host: run the game with http_proxy pointing here, and a GET for any host gets
//   the file named by the URL's last path segment from the www folder, 404 where there is none,
//   and a plain page for a site's root.
// Both share one port: a Photon client opens with the byte 0xF3, anything else is HTTP.
// Usage: PhotonServer [PORT (5055)] [WWW FOLDER (www beside the program)]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Hashtable = System.Collections.Generic.Dictionary<object, object>;

public class PhotonStandInServer
{
    public class Player
    {
        public int id;
        public string name;
        public Hashtable props = new Hashtable();
        public Room room;
        internal BinaryWriter writer;
    }

    public class Room
    {
        public string name;
        public int maxPlayers;
        public bool isOpen, isVisible;
        public Hashtable props;
        public string[] lobbyKeys;
        public readonly List<Player> players = new List<Player>();
    }

    public readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    public readonly List<Player> players = new List<Player>();
    readonly List<TcpClient> clients = new List<TcpClient>();
    readonly TcpListener listener;
    readonly string www;
    int lastId;

    public PhotonStandInServer(int port, string www)
    {
        this.www = www;
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public static void Main(string[] args)
    {
        PhotonStandInServer server = new PhotonStandInServer(args.Length > 0 ? int.Parse(args[0]) : 5055,
            args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "www"));
        Console.WriteLine("Photon and web host stand-in listening on 127.0.0.1:" + server.Port);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Stop()
    {
        listener.Stop();
        lock (this) clients.ForEach(c => c.Close());
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                lock (this) clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException) { }
    }

    void Serve(TcpClient client)
    {
        using (client)
        {
            NetworkStream stream = client.GetStream();
            int first = stream.ReadByte();
            if (first != 0xF3)
            {
                ServeHttp(stream, (char)first);
                return;
            }
            BinaryReader reader = new BinaryReader(stream);
            Player player = new Player { writer = new BinaryWriter(stream) };
            lock (this) { player.id = ++lastId; players.Add(player); }
            try
            {
                while (true)
                {
                    object[] message = (object[])Wire.Read(reader);
                    lock (this) Handle(player, message);
                }
            }
            catch (Exception) { }
            lock (this) { Leave(player); players.Remove(player); clients.Remove(client); }
        }
    }

    void Handle(Player player, object[] m)
    {
        switch ((string)m[0])
        {
            case "hello": Reply(player, player.id); break;
            case "ping": Reply(player); break;
            case "lobby":
                Reply(player, players.Count, rooms.Count, rooms.Values.Sum(r => r.players.Count),
                    rooms.Values.Where(r => r.isVisible).Select(r => (object)new object[] { r.name, r.maxPlayers, r.players.Count, LobbyProps(r) }).ToArray());
                break;
            case "join": Join(player, (string)m[1], m); break;
            case "leave": Leave(player); Reply(player); break;
            case "props":
                foreach (KeyValuePair<object, object> p in (Hashtable)m[1]) player.props[p.Key] = p.Value;
                player.room?.players.Where(o => o != player).ToList().ForEach(o => Send(o, "props", player.id, m[1]));
                Reply(player);
                break;
        }
    }

    Hashtable LobbyProps(Room room) => room.props.Where(p => room.lobbyKeys.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);

    /// <summary>Joins the room, or creates it with the sent options; a full or closed room refuses.</summary>
    void Join(Player player, string roomName, object[] m)
    {
        player.name = (string)m[2];
        if (!rooms.TryGetValue(roomName, out Room room))
            rooms[roomName] = room = new Room { name = roomName, maxPlayers = (int)m[3], isOpen = (bool)m[4], isVisible = (bool)m[5], props = (Hashtable)m[6] ?? new Hashtable(), lobbyKeys = (string[])m[7] ?? new string[0] };
        else if (!room.isOpen || (room.maxPlayers > 0 && room.players.Count >= room.maxPlayers))
        {
            Reply(player, false);
            return;
        }
        Leave(player);
        room.players.ForEach(o => Send(o, "joined", player.id, player.name, player.props));
        room.players.Add(player);
        player.room = room;
        Reply(player, true, room.maxPlayers, room.props, room.players.Select(p => (object)new object[] { p.id, p.name, p.props }).ToArray());
    }

    void Leave(Player player)
    {
        Room room = player.room;
        if (room == null) return;
        player.room = null;
        room.players.Remove(player);
        room.players.ForEach(o => Send(o, "left", player.id));
        if (room.players.Count == 0) rooms.Remove(room.name);
    }

    void Reply(Player player, params object[] values) => Send(player, new object[] { "reply" }.Concat(values).ToArray());

    static void Send(Player player, params object[] message)
    {
        try { Wire.Send(player.writer, message); }
        catch (Exception) { }
    }

    void ServeHttp(NetworkStream stream, char first)
    {
        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
        string[] request = (first + reader.ReadLine()).Split(' ');
        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
        string file = request.Length > 1 ? request[1].Substring(request[1].LastIndexOf('/') + 1) : string.Empty;
        string path = Path.Combine(www, file);
        bool found = file == string.Empty || File.Exists(path);
        byte[] body = file == string.Empty ? Encoding.UTF8.GetBytes("<html><body>Stand-in web host</body></html>")
            : found ? File.ReadAllBytes(path) : Encoding.UTF8.GetBytes("Not found");
        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + (found ? "200 OK" : "404 Not Found") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
        stream.Write(head, 0, head.Length);
        stream.Write(body, 0, body.Length);
    }
}
