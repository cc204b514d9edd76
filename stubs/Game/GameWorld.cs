// Stand-in for the game itself (the host program's side, not a library): boots BepInEx's chain
// loader on the plug-in, makes the scenes (Title, Airport, islands) with the game's objects, runs the
// frame loop and plays the local player's actions. Both the host program and the tests call it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public static class GameWorld
{
    private const float AirportFloorY = 0f;

    private static string _nickName = "Player";
    private static bool _airportRemixed;
    private static AudioMixer _mixer;
    private static ItemDatabase _items;
    private static int _relayPort;
    private static bool _serve;

    /// <summary>Held around each frame of the wall-clock loop of a shared room; the host program holds it
    /// around each command, so commands and frames never run at once.</summary>
    public static readonly object FrameLock = new object();

    /// <summary>Whether the game plays in a room shared through the relay (frames then follow the wall clock).</summary>
    public static bool Shared => _relayPort != 0;

    /// <summary>Items of the game: prefab name and the name it shows.</summary>
    private static readonly (string name, string display)[] GameItems =
    {
        ("Marshmallow", "Marshmallow"), ("Glizzy", "Glizzy"), ("Lollipop", "Big Lollipop"),
        ("ScoutCookies", "Scout Cookies"), ("Airplane Food", "Airline Food"), ("Balloon", "Balloon"),
        ("Flare", "Flare"), ("Bugle", "Bugle"), ("Parasol", "Parasol"), ("Lantern", "Lantern"),
        ("BalloonBunch", "Balloon Bunch"), ("Glider", "Glider"), ("Jetpack", "Jetpack"),
        ("Rocketpack", "Rocket Pack"), ("ScoutCannonItem", "Scout Cannon"), ("RopeSpool", "Rope Spool"),
    };

    /// <summary>Loads the plug-ins as BepInEx does, then shows the Title scene.</summary>
    public static void Boot(string nickName, bool airportRemixed, params Assembly[] plugins)
    {
        _nickName = nickName;
        _airportRemixed = airportRemixed;
        MakeAssets();
        SceneManager.Populate = Populate;
        if (airportRemixed) Chainloader.RegisterForeignPlugin("telvedex.Airport_Remixed", "Airport Remixed", "1.0.0");
        Chainloader.Start(plugins);
        LoadScene("Title");
    }

    private static void MakeAssets()
    {
        if (_mixer != null) return;
        _mixer = AudioMixer.Create("Master", new[] { "Master", "Master/SFX" }, new Dictionary<string, float> { ["SFXVolume"] = 0f });
        new StaticReferences { name = "StaticReferences", masterMixerGroup = _mixer.FindMatchingGroups("Master")[0] };
        TMP_FontAsset.Create("DarumaDropOne-Regular SDF");
        _items = new ItemDatabase { name = "ItemDatabase" };
        ushort id = 0;
        foreach ((string name, string display) in GameItems)
        {
            var go = new GameObject(name) { hideFlags = HideFlags.HideAndDontSave };
            Item item = go.AddComponent<Item>();
            item.displayName = display;
            _items.itemLookup[id++] = item;
        }
    }

    public static void LoadScene(string name) => SceneManager.LoadScene(name);

    private static void Populate(string scene)
    {
        if (scene == "Title")
        {
            PhotonNetwork.LeaveRoom();
            // A run ends at the title: the next one starts with empty hands.
            Player.localPlayer = null;
            new GameObject("TitleMenu");
            return;
        }
        if (!PhotonNetwork.InRoom && !(Shared && PhotonNetwork.JoinRelayRoom(_relayPort, _nickName, _serve)))
            PhotonNetwork.JoinSoloRoom(_nickName);
        if (scene == "Airport") MakeAirport();
        else new GameObject("Map").transform.position = Vector3.zero;
        if (scene == "Airport" && _airportRemixed) new GameObject("Airport Remixed").AddComponent<RemixedTerminal>();
        MakeLocalPlayer();
    }

    /// <summary>The airport's hall: an unreadable collider mesh and a readable fence mesh.</summary>
    private static void MakeAirport()
    {
        var map = new GameObject("Map");
        var bl = new GameObject("BL_Airport");
        bl.transform.SetParent(map.transform, false);
        var meshes = new GameObject("Main Meshes");
        meshes.transform.SetParent(bl.transform, false);
        var airport = new GameObject("Airport");
        airport.transform.SetParent(meshes.transform, false);

        var hall = new Mesh { name = "AirportHall" };
        hall.vertices = new[]
        {
            new Vector3(-60f, AirportFloorY, -20f), new Vector3(60f, AirportFloorY, -20f),
            new Vector3(60f, AirportFloorY, 160f), new Vector3(-60f, AirportFloorY, 160f),
        };
        hall.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        hall.UploadMeshData(true);
        airport.AddComponent<MeshCollider>().sharedMesh = hall;

        var fenceObject = new GameObject("AirportFence");
        fenceObject.transform.SetParent(airport.transform, false);
        var fence = new Mesh { name = "AirportFence" };
        fence.vertices = new[]
        {
            new Vector3(-20f, AirportFloorY, 110f), new Vector3(20f, AirportFloorY, 110f),
            new Vector3(20f, AirportFloorY, 130f), new Vector3(-20f, AirportFloorY, 130f),
            new Vector3(-13f, 0f, 122.9f), new Vector3(0.5f, 0f, 122.9f),
            new Vector3(0.5f, 4f, 122.9f), new Vector3(-13f, 4f, 122.9f),
        };
        fence.subMeshCount = 2;
        fence.SetTriangles(new[] { 0, 2, 1, 0, 3, 2 }, 0);
        fence.SetTriangles(new[] { 4, 6, 5, 4, 7, 6 }, 1);
        fenceObject.AddComponent<MeshFilter>().sharedMesh = fence;
        Shader peak = Shader.Find("W/Peak_Standard");
        fenceObject.AddComponent<MeshRenderer>().sharedMaterials = new[]
        {
            new Material(peak) { name = "M_Airport_Floor" },
            new Material(peak) { name = "M_Airport_ChainFence" },
        };
    }

    private static void MakeLocalPlayer()
    {
        var body = new GameObject("Character [" + _nickName + "]");
        body.AddComponent<CapsuleCollider>();
        body.AddComponent<CharacterItems>();
        Character character = body.AddComponent<Character>();
        character.isLocal = true;
        Character.localCharacter = character;
        // The player's items go with it from scene to scene, as in the game.
        ItemSlot[] carried = Player.localPlayer?.itemSlots;
        Player player = body.AddComponent<Player>();
        for (int i = 0; carried != null && i < carried.Length; i++) player.itemSlots[i].prefab = carried[i].prefab;
        body.AddComponent<CharacterInput>();
        body.transform.position = new Vector3(0f, AirportFloorY, 100f);

        var camera = new GameObject("MainCamera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.AddComponent<MainCamera>();
        camera.transform.SetParent(body.transform, false);
        camera.transform.localPosition = new Vector3(0f, 1.6f, 0f);

        new GameObject("Interaction").AddComponent<Interaction>();
        new GameObject("SFX_Player").AddComponent<SFX_Player>().defaultMixerGroup = _mixer.FindMatchingGroups("Master/SFX")[0];
        new GameObject("CursorHandler").AddComponent<CursorHandler>();
    }

    public static Character Me => Character.localCharacter;

    /// <summary>
    /// Plays in a room shared with another player through the relay on 127.0.0.1:port (serve: opened
    /// by this process, whose player joins first): the rooms joined from now on are that room, and
    /// the frame loop runs on the wall clock in the background, one frame per 1/30 s of real time,
    /// each frame under FrameLock.
    /// </summary>
    public static void Share(int port, bool serve)
    {
        _relayPort = port;
        _serve = serve;
        new System.Threading.Thread(RunOnWallClock) { IsBackground = true, Name = "Frame loop" }.Start();
    }

    /// <summary>Frames follow the wall clock; frames a command ran itself count, so the simulated
    /// clock never runs ahead of real time for long.</summary>
    private static void RunOnWallClock()
    {
        var wall = System.Diagnostics.Stopwatch.StartNew();
        double start;
        lock (FrameLock) start = Time.timeAsDouble;
        while (true)
        {
            lock (FrameLock)
            {
                for (int n = 0; n < 5 && Time.timeAsDouble + Engine.Step <= start + wall.Elapsed.TotalSeconds; n++)
                {
                    try { Engine.Frame(); }
                    catch (Exception e) { Console.WriteLine("[Error  : Unity Log] " + e); }
                }
            }
            System.Threading.Thread.Sleep(5);
        }
    }

    /// <summary>The room as this client sees it: its name and master client, then each player with
    /// actor number, nickname and custom properties.</summary>
    public static IEnumerable<string> Players()
    {
        if (!PhotonNetwork.InRoom)
        {
            yield return "not in a room";
            yield break;
        }
        yield return $"room {PhotonNetwork.CurrentRoom.Name}: master #{PhotonNetwork.MasterClient?.ActorNumber}, {Properties(PhotonNetwork.CurrentRoom.CustomProperties)}";
        foreach (Photon.Realtime.Player p in PhotonNetwork.PlayerList)
            yield return $"#{p.ActorNumber} {p.NickName}" + (p.IsLocal ? " (you)" : "")
                + (p.ActorNumber == PhotonNetwork.MasterClient?.ActorNumber ? " (master)" : "") + " " + Properties(p.CustomProperties);
    }

    private static string Properties(ExitGames.Client.Photon.Hashtable table)
        => "{" + string.Join(", ", table.Select(kv => kv.Key + "=" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture))
            .OrderBy(s => s, StringComparer.Ordinal)) + "}";

    /// <summary>Runs the frame loop for the given simulated seconds; in a shared room waits that many
    /// real seconds while the wall-clock loop runs the frames (call it without holding FrameLock).</summary>
    public static void Wait(float seconds)
    {
        if (Shared)
        {
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
            return;
        }
        int frames = Math.Max(1, (int)Math.Round(seconds / Engine.Step));
        for (int i = 0; i < frames; i++) Engine.Frame();
    }

    public static string Goto(Vector3 position)
    {
        Me.transform.position = position;
        Engine.Frame();
        return "You stand at " + position + ".";
    }

    /// <summary>Stands 0.8 m in front of the object, on the floor, facing it.</summary>
    public static string Goto(string target)
    {
        GameObject go = Resolve(target, out string error);
        if (go == null) return error;
        Vector3 center = go.GetComponentInParent<IInteractible>()?.Center() ?? go.transform.position;
        Vector3 away = Me.transform.position - center;
        away.y = 0f;
        if (away.sqrMagnitude < 1e-4f) away = go.transform.forward;
        away.y = 0f;
        Vector3 stand = center + away.normalized * 0.8f;
        stand.y = Me.transform.position.y;
        Me.transform.position = stand;
        Me.transform.rotation = Quaternion.LookRotation(new Vector3(center.x - stand.x, 0f, center.z - stand.z));
        Engine.Frame();
        return $"You stand in front of {go.name} at {stand}.";
    }

    /// <summary>Hovers the object's interactible and reports its name and prompt.</summary>
    public static string Look(string target)
    {
        IInteractible it = Interactible(target, out string error);
        if (it == null) return error;
        it.HoverEnter();
        string line = $"{it.GetName()}: {it.GetInteractionText()}";
        it.HoverExit();
        return line;
    }

    /// <summary>
    /// Hovers, then presses: an IInteractibleConstant is held for its interact time, then the cast
    /// finishes. Says why when the object is not interactible or out of reach.
    /// </summary>
    public static string Use(string target)
    {
        IInteractible it = Interactible(target, out string error);
        if (it == null) return error;
        Character me = Me;
        float distance = Vector3.Distance(MainCamera.instance.transform.position, it.Center());
        float reach = Interaction.instance.distance;
        if (distance > reach)
            return $"{it.GetName()} is out of reach ({distance.ToString("F1", CultureInfo.InvariantCulture)} m, reach {reach.ToString("F1", CultureInfo.InvariantCulture)} m).";
        it.HoverEnter();
        string line = $"{it.GetName()}: {it.GetInteractionText()}";
        if (!it.IsInteractible(me))
        {
            it.HoverExit();
            return line + " (not interactible now)";
        }
        it.Interact(me);
        if (it is IInteractibleConstant hold && hold.IsConstantlyInteractable(me))
        {
            float held = 0f, needed = hold.GetInteractTime(me);
            while (held < needed)
            {
                Engine.Frame();
                held += Engine.Step;
                if (!hold.IsConstantlyInteractable(me))
                {
                    hold.CancelCast(me);
                    it.HoverExit();
                    return line + " (cast cancelled)";
                }
            }
            hold.Interact_CastFinished(me);
            hold.ReleaseInteract(me);
        }
        Engine.Frame();
        it.HoverExit();
        return line;
    }

    /// <summary>Presses the key for one frame; then the cursor's state and the character's sampled movement input.</summary>
    public static string Key(KeyCode key)
    {
        Input.Press(key);
        Engine.Frame();
        string input = Me != null ? Me.GetComponent<CharacterInput>().movementInput.ToString() : "none";
        return $"cursor {Cursor.lockState}, {(Cursor.visible ? "visible" : "hidden")}; input {input}";
    }

    public static void Click(float x, float y)
    {
        Event.QueueMouseDown(new Vector2(x, y));
        Engine.Frame();
    }

    /// <summary>The labels drawn in the last frame's repaint.</summary>
    public static IEnumerable<string> Gui()
        => GUI.Labels.Select(l => $"{l.Position}: {l.Text}");

    /// <summary>World texts: path and text of every active text object.</summary>
    public static IEnumerable<string> Texts()
        => UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.InstanceID)
            .Where(t => !string.IsNullOrEmpty(t.text))
            .Select(t => $"{PathOf(t.transform)}: {t.text.Replace("\n", " | ")}");

    public static IEnumerable<string> Find(string part)
        => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID)
            .Where(t => t.name.Contains(part, StringComparison.OrdinalIgnoreCase))
            .Select(t => $"{PathOf(t)} at {t.position}");

    /// <summary>The clips started since last asked, then each looping source playing now at its volume now.</summary>
    public static IEnumerable<string> Sounds()
        => AudioSource.TakePlayed().Select(s => s.ToString()).Concat(
            UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.InstanceID)
                .Where(s => s.loop && s.isPlaying && s.isActiveAndEnabled)
                .Select(s => "playing " + s.Sounding(s.clip, s.volume, PathOf(s.transform))));

    public static IEnumerable<string> Items()
    {
        Player player = Player.localPlayer;
        if (player == null) yield break;
        foreach (ItemSlot slot in player.itemSlots)
            yield return $"slot {slot.itemSlotID}: " + (slot.IsEmpty() ? "empty" : $"{slot.prefab.GetItemName()} ({slot.prefab.name})");
    }

    /// <summary>Picks an item up from the floor into the first free slot.</summary>
    public static string Pickup(string target)
    {
        GameObject go = Resolve(target, out string error);
        if (go == null) return error;
        Item item = go.GetComponentInParent<Item>();
        if (item == null) return go.name + " is no item.";
        if (Vector3.Distance(Me.Center, item.transform.position) > Interaction.instance.distance + 1f)
            return item.GetItemName() + " is out of reach.";
        ItemSlot free = Player.localPlayer.itemSlots.FirstOrDefault(s => s.IsEmpty());
        if (free == null) return "Your slots are full.";
        string prefabName = item.name.Replace("(Clone)", "").Trim();
        _items.TryGetItemPrefab(prefabName, out Item prefab);
        free.prefab = prefab;
        UnityEngine.Object.Destroy(item.gameObject);
        Engine.Frame();
        return $"Picked up {item.GetItemName()} into slot {free.itemSlotID}.";
    }

    public static void Language(LocalizedText.Language language) => LocalizedText.SetLanguage(language);

    public static void Die() { Me.data.dead = true; Engine.Frame(); }

    public static void Revive() { Me.data.dead = false; Engine.Frame(); }

    private static IInteractible Interactible(string target, out string error)
    {
        GameObject go = Resolve(target, out error);
        if (go == null) return null;
        IInteractible it = go.GetComponentInParent<IInteractible>();
        if (it == null) error = go.name + " is nothing to interact with.";
        return it;
    }

    /// <summary>An active object by path, or by a name that only one active object has.</summary>
    public static GameObject Resolve(string target, out string error)
    {
        error = null;
        GameObject[] named = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID)
            .Where(t => t.name == target || (target.Contains('/') && PathOf(t).EndsWith(target, StringComparison.Ordinal)))
            .Select(t => t.gameObject).ToArray();
        if (named.Length == 1) return named[0];
        error = named.Length == 0 ? $"Nothing named '{target}'." : $"{named.Length} objects are named '{target}'; give a path.";
        return null;
    }

    public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
}

/// <summary>The other plug-in's map root: it builds its terminal a few seconds after the scene loads.</summary>
public class RemixedTerminal : MonoBehaviour
{
    private float _buildAt;

    private void Start() => _buildAt = Time.time + 3f;

    private void Update()
    {
        if (_buildAt <= 0f || Time.time < _buildAt) return;
        _buildAt = 0f;
        foreach (string part in new[] { "Terminal", "Gates", "Runway" })
            new GameObject(part).transform.SetParent(transform, false);
    }
}
