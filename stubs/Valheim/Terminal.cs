// Stand-in for the game Valheim: the command terminal (commands, arguments, output), the console
// (opened with F5, lives across scenes) and the chat window's type.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    // Keyed by lower-case name; ConsoleCommand's constructor adds itself.
    private static Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    private static bool m_terminalInitialized;

    /// <summary>Everything printed so far, one entry per AddString.</summary>
    internal readonly List<string> m_output = new List<string>();

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public delegate List<string> ConsoleOptionsFetcher();

    public class ConsoleEventArgs
    {
        private readonly string[] m_args;

        public ConsoleEventArgs(string[] args, Terminal context)
        {
            m_args = args;
            Context = context;
        }

        /// <summary>The command name counts as the first argument.</summary>
        public int Length => m_args.Length;

        public string this[int index] => m_args[index];

        public Terminal Context { get; }
    }

    public class ConsoleCommand
    {
        public readonly string Command;
        public readonly string Description;
        private readonly ConsoleEvent m_action;

        // The flags describe who may run a command (cheats, servers, admins, worlds); the stand-in
        // has none of those roles, so every registered command runs.
        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false,
            bool isNetwork = false, bool onlyServer = false, bool isSecret = false, bool allowInDevBuild = false,
            bool remoteCommand = false, ConsoleOptionsFetcher optionsFetcher = null, bool alwaysRefreshTabOptions = false,
            bool onlyAdmin = false, bool onlyInGame = false)
        {
            Command = command.ToLowerInvariant();
            Description = description;
            m_action = action;
            commands[Command] = this;
        }

        internal void Run(ConsoleEventArgs args) => m_action?.Invoke(args);
    }

    internal static void ResetStatics()
    {
        commands.Clear();
        m_terminalInitialized = false;
    }

    protected virtual void Awake() => InitTerminal();

    /// <summary>Registers the built-in commands, once per process.</summary>
    public static void InitTerminal()
    {
        if (m_terminalInitialized) return;
        m_terminalInitialized = true;
        new ConsoleCommand("help", "Shows the commands", args =>
        {
            foreach (ConsoleCommand command in commands.Values.OrderBy(item => item.Command, StringComparer.Ordinal))
                args.Context.AddString(command.Command + " - " + command.Description);
        });
    }

    public void AddString(string text) => m_output.Add(text ?? "");

    /// <summary>Runs "name arg arg…"; the name is looked up without case.</summary>
    public void TryRunCommand(string text)
    {
        string[] parts = (text ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        if (commands.TryGetValue(parts[0].ToLowerInvariant(), out ConsoleCommand command))
            command.Run(new ConsoleEventArgs(parts, this));
        else
            AddString("Unknown command: " + parts[0]);
    }
}

public class Console : Terminal
{
    private const int VisibleLines = 20;

    public static Console instance { get; private set; }

    [SerializeField] private GameObject m_window;
    [SerializeField] private TMP_Text m_outputText;

    internal static void Create()
    {
        Canvas canvas = Gui.RootCanvas("Console", 100);
        GameObject owner = canvas.gameObject;
        owner.SetActive(false);
        RectTransform window = Gui.Rect(owner.transform, "ConsoleWindow", Gui.Top, Vector2.zero, new Vector2(1920f, 540f));
        Gui.AddImage(window, Gui.PanelColor);
        window.gameObject.SetActive(false);
        RectTransform text = Gui.Stretch(window, "Output");
        text.offsetMin = new Vector2(16f, 16f);
        text.offsetMax = new Vector2(-16f, -16f);
        Console console = owner.AddComponent<Console>();
        console.m_window = window.gameObject;
        console.m_outputText = Gui.AddText(text, "", 20f, TextAlignmentOptions.BottomLeft);
        DontDestroyOnLoad(owner);
        owner.SetActive(true);
    }

    internal new static void ResetStatics() => instance = null;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool IsVisible() => instance && instance.m_window.activeSelf;

    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.F5)) m_window.SetActive(!m_window.activeSelf);
        // The open window shows the latest lines.
        if (m_window.activeSelf)
            m_outputText.text = string.Join("\n", m_output.Skip(Math.Max(0, m_output.Count - VisibleLines)));
    }

    /// <summary>A line typed and entered: runs it and answers what it printed.</summary>
    internal string Submit(string line)
    {
        int before = m_output.Count;
        TryRunCommand(line);
        return string.Join("\n", m_output.Skip(before));
    }
}

/// <summary>The in-game chat; the stand-in's scenes have no chat window, so there is no instance and nothing focuses it.</summary>
public class Chat : Terminal
{
    public static Chat instance { get; }

    public bool HasFocus() => false;
}
