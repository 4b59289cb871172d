// The example host: does what Unity and the game's scenes do, and nothing more. Scenes builds the
// scenes in build order as the editor laid them out; Program loads the first one and reads
// commands from standard input, one a line (see README).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Scenes
{
    /// <summary>
    /// Clears and refills the engine's scene list in build order, so _Version, the first entry, is
    /// the scene Main loads. Each scene pairs a name with the method that builds its objects, and
    /// both maps share Map.
    /// </summary>
    public static void Register()
    {
        Engine.scenes.Clear();
        Engine.scenes.Add(new("_Version", Version));
        Engine.scenes.Add(new("_MaintMenu", Menu));
        Engine.scenes.Add(new("Desert", Map));
        Engine.scenes.Add(new("Forest", Map));
    }

    static void Version()
    {
        VersionControl version = new GameObject("VersionControl").AddComponent<VersionControl>();
        version.storeLink = "https://play.google.com/store/apps/details?id=com.example.chaosstrike2";
        // Fills the version component's empty fields, then hides the child named oldVersion. That
        // name must be one of the component's transforms after Wire has made its children, or
        // First throws.
        Wire(version, "oldVersion", "");
    }

    static void Menu()
    {
        ConnectMenu menu = new GameObject("Menu").AddComponent<ConnectMenu>();
        // The map names match the Desert and Forest scenes registered above.
        menu.availableMaps = new[] { new ConnectMenu.AvailableMaps { mapName = "Desert" }, new ConnectMenu.AvailableMaps { mapName = "Forest" } };
        // Each prefab is built outside the scene by Prefab, then given the component the menu
        // expects it to carry.
        menu.roomControllerPrefab = Prefab("RoomController");
        menu.roomControllerPrefab.AddComponent<RoomController>();
        menu.buySpotPrefab = Prefab("BuySpot");
        menu.buySpotPrefab.AddComponent<AmmoSpot>();
        menu.roomItemPrefab = Prefab("RoomItem", "lbl_Name", "lbl_Map", "lbl_Mode", "lbl_Capacity");
        // The join button is a child of the room item, so every copy of the item carries its own
        // button and JOIN label.
        Transform join = Point(menu.roomItemPrefab.transform, "btn_Join", 0, 0, 0);
        join.gameObject.AddComponent<UIButton>();
        Label(join, "lbl_Join").text = "JOIN";
        // Hidden names are looked up after nesting, so btn_JoinServer is first moved under
        // mainScreen and then hidden there. Every name before a colon must already be among the
        // menu's transforms.
        Wire(menu, "menuScreen menuCreateScreen menuErrorTextScreen btn_JoinServer btn_NoInternet btn_RestartApp",
            "mainScreen: btn_JoinServer btn_NoInternet lbl_PlayerName lbl_Rating lbl_Ranking lbl_Kills lbl_Deaths lbl_OnlinePlayers lbl_TotalRooms lbl_TotalPlayersRoom lbl_ServerMessage;" +
            "menuScreen: menuLobbyScreen menuCreateScreen; menuLobbyScreen: roomItemScroll; roomItemScroll: roomItemGrid;" +
            "menuCreateScreen: lbl_RoomName bg_RoomName btn_4Player btn_8Player btn_12Player btn_16Player btn_TDM btn_DM btn_Desert btn_Forest;" +
            "menuErrorTextScreen: lbl_Error btn_RestartApp");
        GameServices_Manager services = new GameObject("GameServices").AddComponent<GameServices_Manager>();
        // Set before Wire, which skips fields that already hold a value, so this link is kept.
        services.cMenu = menu;
        Wire(services, "", "");
    }

    static void Map()
    {
        Transform points = new GameObject("_ReferencePoints").transform;
        Point(points, "WelcomeCamera", 0, 10, -20);
        // Point returns the new child, so nesting the calls puts BuySpotA under BuySpots; the next
        // line finds that same BuySpots by name to add BuySpotB beside it.
        Point(Point(points, "BuySpots", 0, 0, 0), "BuySpotA", -30, 0, 0);
        Point(points.Find("BuySpots"), "BuySpotB", 30, 0, 0);
        Point(Point(points, "Ladders", 0, 0, 0), "Ladder1", 10, 0, 10);
        Transform spawnPoints = Point(points, "SpawnPoints", 0, 0, 0);
        // Three spawn points per team. For example, i = 2 gives TeamASpawn2 at (-40, 0, 10) and
        // TeamBSpawn2 at (40, 0, 10).
        for (int i = 1; i <= 3; i++)
        {
            Point(spawnPoints, "TeamASpawn" + i, -40, 0, i * 5);
            Point(spawnPoints, "TeamBSpawn" + i, 40, 0, i * 5);
        }

        GameObject root = new GameObject("UI Root");
        RoomNGUI_Controller hud = root.AddComponent<RoomNGUI_Controller>();
        root.AddComponent<MultiplayerChat>().enabled = false;
        hud.isMobile = true;
        // One prefab object serves all three player lists; it is a widget with four label
        // children.
        hud.delta_scroll_player = hud.bravo_scroll_player = hud.dm_scroll_player = Prefab("PlayerRow", "lbl_Name", "lbl_Kills", "lbl_Deaths", "lbl_Ping");
        hud.report_prefab = Prefab("ReportRow", "lbl_Report");
        Wire(hud, "pauseScreen armoryScreen btnArmory joystick secondary_Screen special_Screen sniperScope",
            "pauseScreen: lbl_RoomDetails menu_tdm menu_ffa scroll_tdm scroll_ffa; menu_tdm: lbl_DeltaTeam lbl_BravoTeam; menu_ffa: lbl_DeathmatchText;" +
            "scroll_tdm: delta_scroll bravo_scroll; delta_scroll: delta_grid; bravo_scroll: bravo_grid; scroll_ffa: dm_scroll; dm_scroll: dm_grid;" +
            "gamePlayScreen: board_TDM board_DM lbl_Time lbl_Money lbl_Health lbl_Ammo lbl_hint_Armory lbl_hint_Respawn lbl_Rating btnArmory report_scroll sniperScope;" +
            "board_TDM: lbl_SwatPoint lbl_ChaosPoint; report_scroll: report_grid; armoryScreen: lbl_armoryMoney primary_Screen secondary_Screen special_Screen");
    }

    /// <summary>
    /// Gives each empty inspector field of the component (screens, labels, sprites, buttons and
    /// textures) a child object of that name, then nests them ("parent: child child; ...") and
    /// hides those that start hidden.
    /// </summary>
    static void Wire(Component component, string hidden, string nesting)
    {
        // Reads public and non-public instance fields, but the next check keeps only public ones
        // and those marked [SerializeField], the fields an inspector would show.
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (field.GetValue(component) != null || !(field.IsPublic || field.IsDefined(typeof(SerializeField)))) continue;
            // Each match creates a child named after the field at the component's local origin.
            // Fields of any other type, such as strings or ints, are left untouched.
            if (field.FieldType == typeof(GameObject))
                field.SetValue(component, Point(component.transform, field.Name, 0, 0, 0).gameObject);
            else if (field.FieldType.Name.StartsWith("UI"))
                field.SetValue(component, typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(field.FieldType)
                    .Invoke(Point(component.transform, field.Name, 0, 0, 0).gameObject, null));
            else if (typeof(Texture).IsAssignableFrom(field.FieldType))
                field.SetValue(component, new Texture2D { name = field.Name });
        }
        // The snapshot is taken once, after every child exists. Reparenting below keeps them all
        // under the component, so name lookups in this array stay valid.
        Transform[] all = component.GetComponentsInChildren<Transform>();
        // Every group must contain a colon, since parts[1] is read. A name missing from the array
        // makes First throw InvalidOperationException.
        foreach (string group in nesting.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            // For example, " menuLobbyScreen: roomItemScroll" gives the parent menuLobbyScreen
            // after Trim, and one child, roomItemScroll.
            string[] parts = group.Split(':');
            foreach (string child in parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries))
                all.First(t => t.name == child).parent = all.First(t => t.name == parts[0].Trim());
        }
        // Deactivates each named object itself. Its children keep their own active flag but are
        // hidden along with it.
        foreach (string name in hidden.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            all.First(t => t.name == name).gameObject.SetActive(false);
    }

    /// <summary>
    /// Creates a named empty object, parents it, then sets its position relative to that parent, so
    /// (0, 0, 0) puts it at the parent's origin.
    /// </summary>
    static Transform Point(Transform parent, string name, float x, float y, float z)
    {
        Transform t = new GameObject(name).transform;
        t.parent = parent;
        t.localPosition = new Vector3(x, y, z);
        return t;
    }

    static UILabel Label(Transform parent, string name) => Point(parent, name, 0, 0, 0).gameObject.AddComponent<UILabel>();

    /// <summary>A prefab: kept out of the scene, and a widget with labels when it names any.</summary>
    static GameObject Prefab(string name, params string[] labels)
    {
        // When labels are named, the prefab root gets a UISprite so it acts as a widget, and each
        // label becomes a UILabel child.
        GameObject prefab = new GameObject(name);
        if (labels.Length > 0) prefab.AddComponent<UISprite>();
        foreach (string label in labels) Label(prefab.transform, label);
        // Taken out of the engine's root list, so Live and Show, which walk only the roots, never
        // reach the prefab itself.
        Engine.roots.Remove(prefab);
        return prefab;
    }
}

public static class Program
{
    public static void Main()
    {
        // Scenes must be registered before the first load.
        Scenes.Register();
        Engine.Load("_Version");
        // Reads until standard input ends (ReadLine returns null) or a quit command arrives.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            // Splits once into the command and the rest, then splits the rest once more. "input
            // lbl_RoomName Big room" gives args[0] = lbl_RoomName and the text "Big room". An
            // empty line gives the command "", which is reported as unknown.
            string[] words = line.Trim().Split(' ', 2);
            string rest = words.Length > 1 ? words[1] : string.Empty;
            string[] args = rest.Split(' ', 2);
            try
            {
                switch (words[0])
                {
                    // Numbers use the invariant culture, so the decimal point is always '.', as in
                    // "wait 0.5".
                    case "wait": Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                    case "call": Call(args[0], args.Length > 1 ? args[1] : null); break;
                    case "input": Live().OfType<UILabel>().First(l => l.name == args[0]).text = args.Length > 1 ? args[1] : string.Empty; break;
                    // rest must be a KeyCode member name, matched case-sensitively, such as
                    // Escape.
                    case "key": Engine.Press(Enum.Parse<KeyCode>(rest)); break;
                    // Needs x then y. A missing y makes args[1] throw, which the catch below
                    // reports.
                    case "click": Engine.Click(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture)); break;
                    case "type": Engine.Type(rest); break;
                    case "show": Show(); break;
                    case "quit": return;
                    default: Console.WriteLine("Unknown command: " + line); break;
                }
            }
            catch (Exception e)
            {
                // An exception thrown inside a method run by reflection arrives wrapped in
                // TargetInvocationException, whose inner exception carries the real message. Any
                // failure only prints, and the loop goes on.
                Console.WriteLine("Error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
            }
        }
    }

    /// <summary>
    /// Collects the components under every root object, working on a copy of the root list. Prefabs
    /// are not roots, so they are never found.
    /// </summary>
    static Component[] Live() => Engine.roots.ToArray().SelectMany(r => r.GetComponentsInChildren<Component>()).ToArray();

    /// <summary>What an NGUI button's On Click does: calls a public method of the live component.</summary>
    static void Call(string target, string arg)
    {
        // target has the form Type.Method; the first live component whose class name equals Type
        // is used.
        string[] names = target.Split('.');
        Component component = Live().First(c => c.GetType().Name == names[0]);
        // GetMethod finds only public methods by this name and throws if the name is overloaded.
        // An unknown name gives null, and the invoke then fails.
        MethodInfo method = component.GetType().GetMethod(names[1]);
        // Every parameter gets the same argument, converted to its type. With one int parameter,
        // "call T.M 3" passes 3. With no argument, a string parameter gets null, while a
        // value-type parameter makes ChangeType throw.
        method.Invoke(component, method.GetParameters().Select(p => Convert.ChangeType(arg, p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
    }

    static void Show()
    {
        Console.WriteLine("Scene " + Application.loadedLevelName);
        foreach (GameObject root in Engine.roots.ToArray()) Show(root.transform, "  ");
        // After the object tree, lists the immediate-mode GUI controls recorded in GUI.controls
        // with their kind, text and rectangle, marking disabled ones.
        foreach ((string kind, string text, Rect rect, bool enabled) in GUI.controls)
            Console.WriteLine("  GUI " + kind + " \"" + text + "\" " + rect + (enabled ? string.Empty : " disabled"));
    }

    static void Show(Transform t, string indent)
    {
        // An inactive object is skipped with its whole subtree, so hidden screens and their
        // children print nothing.
        if (!t.gameObject.activeSelf) return;
        UILabel label = t.GetComponent<UILabel>();
        UISprite sprite = t.GetComponent<UISprite>();
        UIButton button = t.GetComponent<UIButton>();
        // Each line shows the name, followed by a label's quoted text, a sprite's colour and a
        // button's default colour when the object has them.
        Console.WriteLine(indent + t.name + (label ? " \"" + label.text + "\"" : string.Empty)
            + (sprite ? " color " + sprite.color : string.Empty) + (button ? " color " + button.defaultColor : string.Empty));
        foreach (Transform child in t) Show(child, indent + "  ");
    }
}
