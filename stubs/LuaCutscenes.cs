// A plain stand-in for the LuaCutscenes mod: only what this mod calls.
using System;
using System.Collections;
using System.Linq;

namespace Celeste.Mod.LuaCutscenes;

public static class ChoicePrompt {
    public static int Choice;

    /// <summary>
    /// Shows the choices and takes the option whose index is on the next line of standard input; with
    /// no line, the first option, where the menu's cursor starts.
    /// </summary>
    public static IEnumerator Prompt(params string[] dialogIds) {
        Transcript.Print($"choice {string.Join(" / ", dialogIds)}");
        Choice = int.TryParse(Console.In.ReadLine(), out int chosen) ? chosen : 0;
        Transcript.Print($"chose {Choice}: {dialogIds.ElementAtOrDefault(Choice)}");
        yield return null;
    }
}
