// The start: does Unity's part for a player. It sets the save folder, creates the first scene's root
// objects with the game's start components, runs frames, and carries out typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace Host
{
    public class GameHost
    {
        // The first scene's root objects, as views in src/Resources, in the order Unity wakes them.
        static readonly string[] _sceneRoots = { "Boot/Cameras", "ServerClient", "Boot/Brain", "Boot/GameSettings", "Boot/Loader", "Boot/GameLoadingManager", "Boot/Loading" };

        readonly TextWriter _out;
        string _saveFolder;
        // The wall clock when the engine's clock stood at zero: the server's time runs on the engine's clock from there.
        DateTime _startUtc;

        /// <summary>The server stand-in on loopback that the game talks to.</summary>
        public ServerStandIn.GameServer Server { get; private set; }

        public GameHost(TextWriter output)
        {
            _out = output;
        }

        /// <summary>Sets the save folder, starts the server stand-in (on the port of the game's server
        /// setting, or on a free one when port is 0) and creates the first scene, with the game's settings
        /// for a generation when one is named (Classic, SlotsVacation, Lights, BBC, Sega).</summary>
        public void Boot(string saveFolder, int port = -1, string generation = null)
        {
            // The phone's locale: the game formats coins and prices with it.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Directory.CreateDirectory(saveFolder);
            Application.persistentDataPath = Path.GetFullPath(saveFolder);
            if (port < 0) port = ServerStandIn.GameServer.PortFromSettings(Path.Combine(Resources.folder, "ServerSettings.txt"));
            _saveFolder = saveFolder;
            _startUtc = DateTime.UtcNow.AddSeconds(-Time.realtimeSinceStartup);
            // Time does not run back at a new start: it goes on from where the last start's waits took it.
            if (File.Exists(ClockFile) && DateTime.TryParse(File.ReadAllText(ClockFile), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime last) && last > DateTime.UtcNow)
                _startUtc = last.AddSeconds(-Time.realtimeSinceStartup);
            StartServer(port);
            new GameObject("EventSystem", typeof(EventSystem));
            GameSettingsAsset settings = Resources.Load<GameSettingsAsset>("game-settings");
            if (generation != null) settings._generation = (GameGeneration)Enum.Parse(typeof(GameGeneration), generation, true);
            // A Lights game's settings name its own results view: the slideout that UiManager loads in Lights.
            if (settings._generation == GameGeneration.Lights) settings._footprint._value.resultsScreen = "TournamentResultsSlideout";
            foreach (string root in _sceneRoots)
            {
                GameObject view = Resources.Load<GameObject>(root);
                if (view == null) throw new InvalidOperationException("missing view " + root);
                GameObject go = Object.Instantiate(view);
                go.name = view.name;
            }
            EngineLoop.Step();
        }

        /// <summary>The time that the waits took the clock to, kept beside the server's saves.</summary>
        string ClockFile => Path.Combine(_saveFolder, "server", "clock.txt");

        /// <summary>Starts the server stand-in (again) on a port, keeping its saves in the save folder.</summary>
        void StartServer(int port)
        {
            Server = new ServerStandIn.GameServer(ServerStandIn.GameServer.DefaultDataFolder, port, Path.Combine(_saveFolder, "server"));
            Server.Clock = () => _startUtc.AddSeconds(Time.realtimeSinceStartup);
            Server.Start();
            RemoteSaves._serverUrl = Server.Url;
        }

        /// <summary>Carries out one typed command; false once the game has quit.</summary>
        public bool Execute(string line)
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return true;
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "wait":
                    EngineLoop.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                    File.WriteAllText(ClockFile, Server.Clock().ToString("o", CultureInfo.InvariantCulture));
                    break;
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
                    EngineLoop.Step();
                    EngineLoop.Step();
                    break;
                case "tap":
                    if (!Tap(arg)) _out.WriteLine("nothing to tap at " + arg);
                    EngineLoop.Step();
                    break;
                case "hold":
                    int cut = arg.LastIndexOf(' ');
                    if (cut < 0 || !Hold(arg.Substring(0, cut), float.Parse(arg.Substring(cut + 1), CultureInfo.InvariantCulture))) _out.WriteLine("nothing to hold at " + arg);
                    break;
                case "screen":
                    _out.Write(Screen());
                    break;
                case "look":
                    _out.Write(Look(arg));
                    break;
                case "pause":
                    EngineLoop.Pause(true);
                    break;
                case "resume":
                    EngineLoop.Pause(false);
                    EngineLoop.Step();
                    break;
                case "quit":
                    EngineLoop.Quit();
                    break;
                case "server":
                    if (arg == "off") Server.Stop();
                    else if (arg == "on") StartServer(Server.Port);
                    break;
                default:
                    _out.WriteLine("commands: wait SECONDS, key KEYCODE, tap PATH, hold PATH SECONDS, screen, look PATH, pause, resume, server off|on, quit");
                    break;
            }
            return !EngineLoop.QuitRequested;
        }

        /// <summary>A tap on the active object at a path: its button, tk2d button, or pointer and mouse handlers.</summary>
        public static bool Tap(string path)
        {
            GameObject go = GameObject.Find(path);
            if (go == null) return false;
            tk2dButton tk2d = go.GetComponent<tk2dButton>();
            if (tk2d != null) return tk2d.Tap();
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, pointerPress = go };
            bool handled = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler) != null;
            handled |= ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler) != null;
            handled |= ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler) != null;
            if (go.GetComponent<Collider>() != null || go.GetComponent<Collider2D>() != null)
            {
                go.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
                go.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
                go.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
                handled = true;
            }
            return handled;
        }

        /// <summary>A press held on the active object at a path for some seconds of game time, then let go:
        /// its pointer down handlers, then its pointer up and click handlers.</summary>
        public static bool Hold(string path, float seconds)
        {
            GameObject go = GameObject.Find(path);
            if (go == null) return false;
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, pointerPress = go };
            if (ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler) == null) return false;
            EngineLoop.Run(seconds);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
            EngineLoop.Step();
            return true;
        }

        /// <summary>Every active object that shows text, with its path.</summary>
        public static string Screen()
        {
            var lines = new SortedSet<string>(StringComparer.Ordinal);
            foreach (Component c in Object.FindObjectsOfType<Component>())
            {
                string text = null;
                if (c is TMPro.TMP_Text tmp && tmp.enabled && tmp.color.a > 0f) text = tmp.text;
                else if (c is tk2dTextMesh mesh) text = mesh.text;
                if (!string.IsNullOrEmpty(text) && c.gameObject.activeInHierarchy)
                {
                    lines.Add(PathOf(c.transform) + ": " + text.Replace("\n", " | "));
                }
            }
            var sb = new StringBuilder();
            foreach (string l in lines) sb.AppendLine(l);
            return sb.ToString();
        }

        /// <summary>Every active object at and under a path, with its path: what shows there besides text.</summary>
        public static string Look(string path)
        {
            GameObject go = GameObject.Find(path);
            if (go == null) return "nothing shows at " + path + "\n";
            var sb = new StringBuilder();
            foreach (Transform t in go.GetComponentsInChildren<Transform>()) sb.AppendLine(PathOf(t));
            return sb.ToString();
        }

        public static string PathOf(Transform t)
        {
            string path = t.name;
            for (Transform p = t.parent; p != null; p = p.parent) path = p.name + "/" + path;
            return path;
        }
    }
}
