// One run of the game inside this process, as the engine would run it: a fresh start (the engine's state
// and every static of the game and the stand-ins as a new process has them), the two scenes, frames in game
// time, and the typed commands of the host. Program.Main and the tests both drive the game through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The host's options (see README.md).</summary>
public sealed class HostOptions
{
    /// <summary>Folder of the PlayerPrefs file and the cache (Application.persistentDataPath).</summary>
    public string DataPath = "data";
    /// <summary>desktop (default), android, ios or mac.</summary>
    public string Platform = "desktop";
    /// <summary>Base URL every WWW request is sent to; null or empty = offline.</summary>
    public string ServerUrl;
    public int Width = 640, Height = 960;
    /// <summary>Where to copy every log line of the game as it comes (null: nowhere).</summary>
    public TextWriter LogTo;
}

public sealed class GameSession
{
    public HostOptions Options { get; private set; }
    /// <summary>Every log line of the game, and the errors and exceptions among them.</summary>
    public readonly List<string> Log = new List<string>();
    public readonly List<string> Errors = new List<string>();
    public bool HasQuit => EngineHost.QuitRequested;
    public bool IsPaused { get; private set; }

    internal int urlsPrinted, errorsPrinted, adsPrinted, adChecksPrinted;
    internal string notificationsPrinted = "", layoutPrinted = "";
    tk2dUITextInput focusedInput;

    #region Start

    /// <summary>Starts the game as a new process would: fresh state, then "Scene Load", which loads "Scene Main";
    /// returns once the first menu is on the screen.</summary>
    public static GameSession Start(HostOptions options)
    {
        var session = new GameSession { Options = options };
        EngineHost.Reset();
        StaticReset.Run(typeof(EngineHost).Assembly);
        EngineHost.DataPath = Path.GetFullPath(options.DataPath);
        EngineHost.ServerUrl = string.IsNullOrEmpty(options.ServerUrl) ? null : options.ServerUrl;
        EngineHost.Platform = PlatformOf(options.Platform);
        UnityEngine.Screen.SetResolution(options.Width, options.Height, false);
        StaticReset.Run(typeof(AdminBehavior).Assembly);   // after the settings: the game's statics may read them
        EngineHost.LogSink = session.OnLog;
        SceneBuilder.Register();
        EngineHost.LoadScene(SceneBuilder.SceneLoad);
        session.Settle(1f, 20f, () => Globals.menuAdminBehavior == null || Globals.menuAdminBehavior.currentMenu == MenuAdminBehavior.MenuType.None);
        return session;
    }

    public static RuntimePlatform PlatformOf(string name)
    {
        switch ((name ?? "desktop").ToLowerInvariant())
        {
            case "desktop": return RuntimePlatform.LinuxPlayer;
            case "android": return RuntimePlatform.Android;
            case "ios": return RuntimePlatform.IPhonePlayer;
            case "mac": return RuntimePlatform.OSXPlayer;
            default: throw new ArgumentException("platform must be desktop, android, ios or mac: " + name);
        }
    }

    void OnLog(string line)
    {
        Log.Add(line);
        Options.LogTo?.WriteLine("log: " + line);
        if (line.StartsWith("Exception:") || line.StartsWith("Error:")) Errors.Add(line);
    }

    #endregion

    #region Commands

    public const string Help =
        "commands: press <object> <Method> | click <object> | tap <col> <row> | hold <col> <row> | drag <dx> <dy> | key <KeyCode> |\n" +
        "          type <text> | wait <seconds> | pause | resume | resize <w> <h> | cloud | screen | quit   (cells count from 1, top left)";

    /// <summary>Runs one typed command, lets the game settle, and returns the screen (with a note first when the command
    /// was refused).</summary>
    public string Run(string command)
    {
        string note = Execute((command ?? "").Trim());
        string screen = Screen();
        return note == null ? screen : note + "\n" + screen;
    }

    public string Screen() => ScreenPrinter.Print(this);

    string Execute(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return null;
        if (HasQuit) return "the game has quit";
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        string verb = words[0].ToLowerInvariant();
        string rest = line.Substring(words[0].Length).Trim();
        if (IsPaused && verb != "resume" && verb != "quit" && verb != "screen")
            return "the game is paused (resume first)";
        try
        {
            switch (verb)
            {
                case "press" when words.Length == 3: return Press(words[1], words[2]);
                case "click" when words.Length == 2: return Click(words[1]);
                case "tap" when words.Length == 3: return Tap(Int(words[1]), Int(words[2]), 0f);
                case "hold" when words.Length == 3: return Tap(Int(words[1]), Int(words[2]), 1.2f);
                case "drag" when words.Length == 3: return Drag(Float(words[1]), Float(words[2]));
                case "key" when words.Length == 2:
                    if (!Enum.TryParse(words[1], true, out KeyCode key)) return "no such key: " + words[1];
                    // As on a device, the back key first closes an open on-screen keyboard, cancelled.
                    if (key == KeyCode.Escape && EngineHost.TypeText(null)) { Settle(1f); return null; }
                    EngineHost.PressKey(key);
                    KeyToBoard(key);
                    Settle(1f);
                    return null;
                case "type" when rest.Length > 0: return Type(rest);
                case "wait" when words.Length == 2: RunFor(Float(words[1])); return null;
                case "pause" when words.Length == 1: EngineHost.ApplicationPause(true); IsPaused = true; return null;
                case "resume" when words.Length == 1:
                    if (!IsPaused) return "the game is not paused";
                    IsPaused = false;
                    EngineHost.ApplicationPause(false);
                    Settle(1f);
                    return null;
                case "resize" when words.Length == 3: UnityEngine.Screen.SetResolution(Int(words[1]), Int(words[2]), false); Settle(1f); return null;
                case "cloud" when words.Length == 1:
                    CloudKeyValueStore.ChangedExternally(new List<object> { "save" });
                    Settle(1f);
                    return null;
                case "screen" when words.Length == 1: return null;
                case "help" when words.Length == 1: return Help;
                case "quit" when words.Length == 1: Quit(); return null;
                default: return "unknown command: " + line + "\n" + Help;
            }
        }
        catch (FormatException)
        {
            return "bad number in: " + line;
        }
    }

    static int Int(string s) => int.Parse(s, CultureInfo.InvariantCulture);
    static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>The tk2d button whose message target is that object and whose click message is that method.</summary>
    string Press(string target, string method)
    {
        var items = AllItems().Where(i => i.sendMessageTarget != null && NameIs(i.sendMessageTarget, target)
                                          && i.SendMessageOnClickMethodName == method).ToList();
        var toggles = AllToggles().Where(t => t.sendMessageTarget != null && NameIs(t.sendMessageTarget, target)
                                              && t.SendMessageOnToggleMethodName == method).ToList();
        if (items.Count == 0 && toggles.Count == 0) return "no button sends " + method + " to " + target;
        tk2dUIItem item = items.FirstOrDefault(i => i.gameObject.activeInHierarchy);
        tk2dUIToggleButton toggle = toggles.FirstOrDefault(t => t.gameObject.activeInHierarchy);
        if (item == null && toggle == null) return "hidden: " + target + " " + method;
        GameObject place = item != null ? item.gameObject : toggle.gameObject;
        string covered = CoveredBy(place);
        if (covered != null) return "covered by " + covered + ": " + target + " " + method;
        if (item != null) item.SimulateClick(); else toggle.SimulateClick();
        Settle(1f);
        return null;
    }

    /// <summary>A tk2d item, toggle or text field by its object's name (level tiles, pack items, toggles, inputs).</summary>
    string Click(string name)
    {
        var found = AllItems().Select(i => (Component)i).Concat(AllToggles()).Concat(AllInputs())
                              .Where(c => NameIs(c.gameObject, name)).ToList();
        if (found.Count == 0) return "nothing to click named " + name;
        Component c = found.FirstOrDefault(x => x.gameObject.activeInHierarchy);
        if (c == null) return "hidden: " + name;
        string covered = CoveredBy(c.gameObject);
        if (covered != null) return "covered by " + covered + ": " + name;
        switch (c)
        {
            case tk2dUIToggleButton t: t.SimulateClick(); break;
            case tk2dUITextInput input: focusedInput = input; return null;
            case tk2dUIItem i: i.SimulateClick(); break;
        }
        Settle(1f);
        return null;
    }

    /// <summary>The on-screen keyboard if one is open, else the text field clicked last.</summary>
    string Type(string text)
    {
        if (EngineHost.TypeText(text)) { Settle(1f); return null; }
        if (focusedInput != null && focusedInput.gameObject.activeInHierarchy)
        {
            focusedInput.Text = text;
            Settle(0.1f);
            return null;
        }
        return "no keyboard open and no text field selected (click one first)";
    }

    /// <summary>A tap (or a held press) on the screen point of that board cell, through the mouse and the pointer
    /// events of the board's input object.</summary>
    string Tap(int col, int row, float hold)
    {
        var input = BoardInput();
        if (input == null) return "no board on the screen";
        string covered = CoveredBy(input);
        if (covered != null) return "covered by " + covered + ": the board";
        HelperBoardStretch board = Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6
            ? Globals.gameBehavior.helperBoardStretch6 : Globals.gameBehavior.helperBoardStretch9;
        int w = Globals.gameBehavior.puzzleSetup.width, h = Globals.gameBehavior.puzzleSetup.height;
        if (col < 1 || row < 1 || col > w || row > h) return "the board is " + w + "x" + h + " (columns and rows from 1)";
        // The game maps screen points to cells linearly; invert its own mapping at the middle of the cell.
        float x0 = board.GetClickCellX(0f), x1 = board.GetClickCellX(1f);
        float y0 = board.GetClickCellY(0f), y1 = board.GetClickCellY(1f);
        var point = new Vector3((col - 0.5f - x0) / (x1 - x0), (row - 0.5f - y0) / (y1 - y0), 0f);
        EngineHost.MouseDown(point, input);
        EngineHost.Frame();
        if (hold > 0) EngineHost.RunFor(hold);
        EngineHost.MouseUp();
        Settle(1f);
        return null;
    }

    /// <summary>Drags the killer combinations window by (dx, dy) screen pixels, from the middle of its collider; the
    /// first half pixel starts the drag (the game moves the window from the second drag event on).</summary>
    string Drag(float dx, float dy)
    {
        var input = BoardInput();
        var window = UnityEngine.Object.FindObjectsOfType<CombinationWindowBehavior>().FirstOrDefault(w => w.isShown);
        if (input == null || window == null) return "no combinations window on the screen (hold a killer cell first)";
        var box = window.GetComponent<BoxCollider>();
        Vector3 start = Globals.adminBehavior.GameCamera.WorldToScreenPoint(window.transform.position + (box != null ? box.center : Vector3.zero));
        EngineHost.MouseDown(start, input);
        EngineHost.Frame();
        start += new Vector3(0.5f, 0f, 0f);
        EngineHost.MouseMove(start);
        EngineHost.Frame();
        for (int step = 1; step <= 4; step++)
        {
            EngineHost.MouseMove(start + new Vector3(dx, dy, 0f) * (step / 4f));
            EngineHost.Frame();
        }
        EngineHost.MouseUp();
        Settle(1f);
        return null;
    }

    /// <summary>The keyboard's number entry, whose public calls no script of the game makes (the engine's keyboard
    /// would): arrows step the selected number up (up, right) or down (down, left), letters pick their button in word
    /// sudoku. Only while the board is on the screen and not covered.</summary>
    void KeyToBoard(KeyCode key)
    {
        GameObject input = BoardInput();
        if (input == null || CoveredBy(input) != null) return;
        GameBehavior gb = Globals.gameBehavior;
        if (key == KeyCode.UpArrow || key == KeyCode.RightArrow) gb.IncreaseSelectedNumber();
        else if (key == KeyCode.DownArrow || key == KeyCode.LeftArrow) gb.DecreaseSelectedNumber();
        else if (key >= KeyCode.A && key <= KeyCode.Z && gb.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
            gb.PressedLetterInWordoku((char)('a' + (key - KeyCode.A)));
    }

    GameObject BoardInput()
    {
        if (Globals.menuGameplay == null || !Globals.menuGameplay.gameObject.activeInHierarchy) return null;
        var input = Globals.menuGameplay.GetComponentInChildren<KxInput>();
        return input != null ? input.gameObject : null;
    }

    /// <summary>Closing the window: OnApplicationQuit to every script, the save written, the program ends.</summary>
    public void Quit()
    {
        Application.Quit();
    }

    #endregion

    #region Frames

    /// <summary>Runs at least min seconds of game time, then on while a menu transition runs, the win window opens or
    /// busy() holds, up to max seconds in all; while a web request is out, frames follow the clock (as on a device)
    /// for up to 30 s.</summary>
    public void Settle(float min, float max = 10f, Func<bool> busy = null)
    {
        RunFor(min);
        float waited = min;
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!HasQuit && EngineHost.PendingRequests > 0 && clock.Elapsed.TotalSeconds < 30)
        {
            System.Threading.Thread.Sleep(15);
            EngineHost.Frame();
        }
        while (waited < max && !HasQuit && (Busy() || (busy != null && busy())))
        {
            RunFor(0.1f);
            waited += 0.1f;
        }
        if (EngineHost.PendingRequests == 0) RunFor(0.2f);   // the coroutines that read the answers
    }

    /// <summary>Frames for that much game time; while a web request is out each frame waits its time on the clock, so
    /// game time does not run ahead of a reply (a promotion image has 3 s to come).</summary>
    static void RunFor(float seconds)
    {
        int frames = Math.Max(1, (int)Math.Ceiling(seconds / EngineHost.FrameTime - 1e-4));
        for (int i = 0; i < frames; i++)
        {
            if (EngineHost.PendingRequests > 0) System.Threading.Thread.Sleep((int)(EngineHost.FrameTime * 1000));
            EngineHost.Frame();
        }
    }

    static bool Busy()
    {
        if (Globals.menuAdminBehavior == null) return false;
        if (Globals.menuAdminBehavior.isDoingTransition) return true;
        MenuHelpGameplay help = Globals.menuHelpGameplay;   // the help page coasting to a heading
        if (help != null && help.gameObject.activeInHierarchy && help.scrollContents.isSwipeScrollingInProgress) return true;
        MenuGameplay g = Globals.menuGameplay;
        // The win window is settled when its buttons answer and the stars have landed.
        return g != null && g.transPuzzleWonMessage.gameObject.activeInHierarchy
               && (!(bool)Private(g, "winWindowIsFullyShown") || g.spriteStar1.gameObject.activeSelf);
    }

    #endregion

    #region Finding what is on the screen

    internal static IEnumerable<tk2dUIItem> AllItems() => Scene().SelectMany(g => g.GetComponents<tk2dUIItem>());
    internal static IEnumerable<tk2dUIToggleButton> AllToggles() => Scene().SelectMany(g => g.GetComponents<tk2dUIToggleButton>());
    internal static IEnumerable<tk2dUITextInput> AllInputs() => Scene().SelectMany(g => g.GetComponents<tk2dUITextInput>());

    /// <summary>Every object of the scenes (active or not), prefab templates and their children excepted.</summary>
    internal static IEnumerable<GameObject> Scene()
    {
        var live = new HashSet<GameObject>(EngineHost.AllObjects);
        return live.Where(g => live.Contains(g.transform.root.gameObject));
    }

    /// <summary>Matches an object's name; spawned copies also answer to their prefab's name.</summary>
    static bool NameIs(GameObject go, string name) =>
        go.name == name || (go.name.StartsWith(name) && (go.name.Substring(name.Length).StartsWith("(Clone)")
                                                        || go.name.Substring(name.Length).All(char.IsDigit)));

    /// <summary>A dialog in front of the button that takes the touch instead (message boxes, the in-game menus, the win
    /// window, the combo lists), or null when the button is not covered.</summary>
    internal static string CoveredBy(GameObject place)
    {
        // The promotion banner comes up with the win window (MenuGameplay) and is pressed beside it.
        bool banner = Globals.adminBehavior != null && place.transform.IsChildOf(Globals.adminBehavior.transNorvitiaBanner);
        foreach ((Transform layer, string name) in ModalLayers())
            if (layer != null && layer.gameObject.activeInHierarchy)
                return place.transform.IsChildOf(layer) || (banner && layer == Globals.menuGameplay.transPuzzleWonMessage) ? null : name;
        return null;
    }

    static IEnumerable<(Transform, string)> ModalLayers()
    {
        if (Globals.messageBoxBehavior != null) yield return (Globals.messageBoxBehavior.transMessageBox, "the message box");
        if (Globals.adminBehavior != null) yield return (Globals.adminBehavior.transNorvitiaInterstitial, "the promotion");
        MenuGameplay g = Globals.menuGameplay;
        if (g != null && g.gameObject.activeInHierarchy)
        {
            yield return (g.mbQuickHelp.transMessageBox, "the quick help");
            yield return (g.transPuzzleWonMessage, "the win window");
            yield return (g.transIngamePopupMenu, "the pause menu");
            yield return (g.transIngameGameplayMenu, "the gameplay menu");
        }
        MenuSelectMode m = Globals.menuSelectMode;
        if (m != null && m.gameObject.activeInHierarchy)
        {
            yield return (m.transComboMode, "the mode list");
            yield return (m.transComboDiff, "the difficulty list");
        }
    }

    internal static object Private(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(target);

    #endregion

    #region For tests and scripts

    public string Menu => Globals.menuAdminBehavior == null ? "None" : Globals.menuAdminBehavior.currentMenu.ToString();

    /// <summary>The loaded puzzle's solution, [column, row] from 0 (null without a puzzle).</summary>
    public int[,] Solution()
    {
        object puzzle = Globals.gameBehavior == null ? null : Private(Globals.gameBehavior, "currentPuzzle");
        return puzzle == null ? null : (int[,])Private(puzzle, "correct");
    }

    /// <summary>The typed commands that fill every cell not yet right with the solution: number button, then the taps
    /// (or, with cell-first input, tap then button). With leave > 0 that many cells stay open.</summary>
    public List<string> SolveCommands(int leave = 0)
    {
        object puzzle = Private(Globals.gameBehavior, "currentPuzzle");
        int[,] correct = (int[,])Private(puzzle, "correct"), current = (int[,])Private(puzzle, "current");
        var cells = new List<(int n, int x, int y)>();
        for (int y = 0; y < correct.GetLength(1); y++)
            for (int x = 0; x < correct.GetLength(0); x++)
                if (current[x, y] != correct[x, y]) cells.Add((correct[x, y], x, y));
        cells = cells.Take(Math.Max(0, cells.Count - leave)).OrderBy(c => c.n).ToList();
        var commands = new List<string>();
        bool cellFirst = Globals.savegame.inputMethod;
        int selected = Globals.gameBehavior.currentSelectedNumber;
        foreach (var (n, x, y) in cells)
        {
            string tap = "tap " + (x + 1) + " " + (y + 1), press = "press Gameplay Button" + n;
            if (cellFirst) { commands.Add(tap); commands.Add(press); }
            else
            {
                if (selected != n) commands.Add(press);
                selected = n;
                commands.Add(tap);
            }
        }
        return commands;
    }

    #endregion
}

/// <summary>Puts every static field of an assembly back as a new process has it: fields to their defaults, then the
/// static constructors run again (called through their code pointer: reflection will not run a type initializer
/// twice). A read-only field keeps its object, which compiled code may hold, with the fresh contents copied in when
/// it is a list or dictionary.</summary>
static class StaticReset
{
    public static void Run(Assembly assembly)
    {
        Type[] types;
        try { types = assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        foreach (Type type in types)
        {
            if (type.ContainsGenericParameters || type.IsInterface || type.Name.StartsWith("<")) continue;   // compiler-made: constant data, lambda caches
            FieldInfo[] fields = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                                     .Where(f => !f.IsLiteral).ToArray();
            if (fields.Length == 0) continue;
            try
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                var kept = fields.Where(f => f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));
                foreach (FieldInfo f in fields.Where(f => !f.IsInitOnly))
                    f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                if (type.TypeInitializer != null) Emit(type, il =>
                {
                    il.Emit(OpCodes.Ldc_I8, (long)type.TypeInitializer.MethodHandle.GetFunctionPointer());
                    il.Emit(OpCodes.Conv_I);
                    il.EmitCalli(OpCodes.Calli, CallingConventions.Standard, null, Type.EmptyTypes, null);
                })(null);
                foreach (var pair in kept)
                {
                    object fresh = pair.Key.GetValue(null), old = pair.Value;
                    if (ReferenceEquals(fresh, old) || old == null) continue;
                    if (old is IDictionary od && fresh is IDictionary fd) { od.Clear(); foreach (DictionaryEntry e in fd) od[e.Key] = e.Value; }
                    else if (!(old is Array) && fresh is IEnumerable items && old.GetType().GetMethod("Clear", Type.EmptyTypes) is MethodInfo clear)
                    {
                        clear.Invoke(old, null);
                        MethodInfo add = old.GetType().GetMethods().FirstOrDefault(m => (m.Name == "Add" || m.Name == "Enqueue") && m.GetParameters().Length == 1);
                        if (add != null) foreach (object o in items) add.Invoke(old, new[] { o });
                    }
                    FieldInfo field = pair.Key;
                    Emit(type, il =>
                    {
                        il.Emit(OpCodes.Ldarg_0);
                        il.Emit(field.FieldType.IsValueType ? OpCodes.Unbox_Any : OpCodes.Castclass, field.FieldType);
                        il.Emit(OpCodes.Stsfld, field);
                    })(old);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("host: could not reset the statics of " + type.FullName + ": " + (e.InnerException ?? e).Message);
            }
        }
    }

    static Action<object> Emit(Type owner, Action<ILGenerator> body)
    {
        var method = new DynamicMethod("reset", null, new[] { typeof(object) }, owner.Module, true);
        ILGenerator il = method.GetILGenerator();
        body(il);
        il.Emit(OpCodes.Ret);
        return (Action<object>)method.CreateDelegate(typeof(Action<object>));
    }
}
