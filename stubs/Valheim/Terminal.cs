// Stand-in for the game's console (Terminal): commands registered by name, a line run as the
// command its first word names (with or without a leading "/"), its output printed.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public class ConsoleEventArgs
    {
        public string[] Args;
        public string ArgsAll;
        public Terminal Context;
    }

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleCommand
    {
        public readonly string Command, Description;
        public readonly ConsoleEvent Action;
        public ConsoleCommand(string command, string description, ConsoleEvent action)
        {
            Command = command; Description = description; Action = action;
            commands[command.ToLowerInvariant()] = this;
        }
    }

    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    private static bool initialized;

    // The host's commands, once.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InitTerminal()
    {
        if (initialized) return;
        initialized = true;
        // Only HostCommands are registered here, and nothing else is set up; Valheim's own
        // InitTerminal instead creates the game's built-in console commands.
        HostCommands.Register();
    }

    /// <summary>
    /// This stub writes the line to standard output, while Valheim's AddString appends it to the
    /// in-game console window's text.
    /// </summary>
    public void AddString(string text) => Console.WriteLine(text);

    public bool TryRunCommand(string line)
    {
        line = (line ?? "").Trim();
        if (line.StartsWith("/")) line = line.Substring(1);
        if (line.Length == 0) return false;
        int space = line.IndexOf(' ');
        var name = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
        if (!commands.TryGetValue(name, out var command)) { AddString("unknown command: " + name); return false; }
        var rest = space < 0 ? "" : line.Substring(space + 1);
        command.Action(new ConsoleEventArgs { ArgsAll = rest, Args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries), Context = this });
        return true;
    }
}
