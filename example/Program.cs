/*
 * Drives the mod outside the game. Run splits its words into event names, each followed by its
 * timed cues, then builds one level with LayOutRoom and hands the events to RunEvent in turn.
 * RunEvent starts each event through a fresh trigger and steps the level one frame at a time,
 * applying any cues that are due. It stops when the new cutscene has left the scene, when it has
 * no unfinished coroutine, or after MaxSeconds. All events share one level, session and player, so
 * flags, counters and positions carry over from one event to the next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace LEVIATHANcutscenes.Start;

/// <summary>
/// Does the loader's and the map's part: loads the module, lays out one room and fires the events
/// it is given, each through a new EventTrigger, printing what each did.
/// </summary>
public static class Example {
    /// <summary>
    /// The most level time one event may run: 600 s, or 36,000 frames at the fixed 1/60 s step. An
    /// event whose cutscene never finishes still returns, and is reported as still running.
    /// </summary>
    private const float MaxSeconds = 600f;

    public static void Main(string[] args) => Run(args);

    /// <summary>
    /// Runs the events in order in one level. A word after an event applies to it: flag:NAME@S sets
    /// the map's flag NAME S seconds in, skip@S skips the cutscene S seconds in.
    /// </summary>
    public static Level Run(params string[] words) {
        Level level = new();
        level.Session.Level = "start";
        Engine.Scene = level;

        Assembly mod = Assembly.Load("LEVIATHANcutscenes");
        Type moduleType = mod.GetTypes().First(t => t.IsSubclassOf(typeof(EverestModule)));
        EverestModule module = (EverestModule) Activator.CreateInstance(moduleType);
        // The module's own settings, session and save data types are created and stored before
        // Load. A type property that gives null would make CreateInstance throw here.
        module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
        module._Session = (EverestModuleSession) Activator.CreateInstance(module.SessionType);
        module._SaveData = (EverestModuleSaveData) Activator.CreateInstance(module.SaveDataType);
        module.Load();
        Console.WriteLine($"loaded {moduleType.Name}: settings {module.SettingsType.Name}, session {module.SessionType.Name}, save data {module.SaveDataType.Name}");

        Player player = LayOutRoom(level);
        for (int i = 0; i < words.Length; i++) {
            string name = words[i];
            List<(float at, string cue)> cues = new();
            // Every following word that starts with flag: or skip@ is a cue of this event and is
            // consumed, so it is not also run as an event. For CS14_ESTART flag:MoveEnd@3 the cue
            // is (3, "flag:MoveEnd@3").
            while (i + 1 < words.Length && (words[i + 1].StartsWith("flag:") || words[i + 1].StartsWith("skip@"))) {
                string cue = words[++i];
                // The seconds are the text after the first '@', read with the invariant culture so
                // 2.5 parses the same under any locale. A flag cue with no '@' parses the whole
                // word and throws FormatException.
                cues.Add((float.Parse(cue[(cue.IndexOf('@') + 1)..], CultureInfo.InvariantCulture), cue));
            }
            RunEvent(level, player, name, cues);
        }

        module.Unload();
        Console.WriteLine($"unloaded {moduleType.Name}");
        return level;
    }

    private static Player LayOutRoom(Level level) {
        level.Session.Audio.Ambience.Parameters.Add(new MEP("wind", 1f));
        Player player = new(Vector2.Zero);
        level.Add(player);
        (string name, float x, float y)[] nodes = {
            ("spawnAbiel", -24, 0), ("walkTo", 64, 0), ("walkTo1", 112, 0), ("walkTo2", 176, 0),
            ("walkTo3", 224, 0), ("walkTo4", 288, 0), ("spawnSacrifice", 256, 0), ("walkToB", 64, 0),
            ("collapseA", 48, 0), ("collapseB", 80, 0), ("collapseC", 104, 0), ("collapseD", 120, 0),
            ("AbielWalkTo", 48, 0), ("AbielWalkToB", 96, 0), ("AbielWalkToC", 144, 0), ("AbielWalkToD", 192, 0),
            ("skipPosition", 320, 0), ("spawnAbielB", 160, 0), ("WalkToE", 96, 0), ("AbielWalkToE", 128, 0),
            ("AbielWalkToE_2", 144, 0), ("AbielWalkToE_3", 144, -48), ("AbielWalkToE3", 112, 0)
        };
        // The tests look nodes up by name through CutsceneNode.Find, which takes the first match,
        // so each name must stay unique.
        foreach ((string name, float x, float y) in nodes)
            level.Add(new CutsceneNode(name, new Vector2(x, y)));
        level.Add(new Bonfire(new Vector2(200, 0)));
        level.Add(new Decal(new Vector2(-40, -24)));
        return player;
    }

    private static void RunEvent(Level level, Player player, string name, List<(float at, string cue)> cues) {
        EventTrigger trigger = new("LEVIATHAN/" + name);
        level.Add(trigger);
        // Cutscenes already in the level are remembered, so the one this trigger adds can be told
        // apart from any left from earlier events.
        HashSet<CutsceneEntity> before = level.Entities.OfType<CutsceneEntity>().ToHashSet();
        float start = level.TimeActive;
        trigger.OnEnter(player);
        CutsceneEntity cutscene = level.Entities.OfType<CutsceneEntity>().FirstOrDefault(c => !before.Contains(c));
        bool running;
        do {
            // Cues are timed from the start of this event, not from level time, and they are
            // applied before the frame's update. ToList copies the due cues so that removing them
            // does not break the enumeration.
            foreach ((float at, string cue) in cues.Where(c => level.TimeActive - start >= c.at).ToList()) {
                cues.Remove((at, cue));
                if (cue.StartsWith("skip@"))
                    level.SkipCutscene();
                else
                    level.Session.SetFlag(cue[5..cue.IndexOf('@')]);
            }
            level.Update();
            // A cutscene counts as done once it has left the scene or every Coroutine on it is
            // finished. A cutscene with no coroutine at all is done after the first frame.
            running = cutscene != null && cutscene.Scene == level && cutscene.Components.OfType<Coroutine>().Any(c => !c.Finished);
        } while (running && level.TimeActive - start < MaxSeconds);
        if (running)
            Console.WriteLine($"{name} still running after {MaxSeconds} s");

        Session session = level.Session;
        Console.WriteLine($"after {name}: room={session.Level} state={player.StateMachine.State} complete={(level.Completed ? "yes" : "no")}"
            + $" flags={string.Join(",", session.Flags.OrderBy(f => f, StringComparer.Ordinal))}"
            + $" counters={string.Join(",", session.Counters.Select(c => $"{c.Key}={c.Value}"))}"
            + $" ambience={string.Join(",", session.Audio.Ambience.Parameters.Select(p => $"{p.Key}={Number(p.Value)}"))}"
            + $" volume={Number(session.Audio.AmbienceVolume)} dummies={level.Entities.OfType<BadelineDummy>().Count()} x={Number(player.X)}");
    }

    /// <summary>
    /// Prints up to two decimals with no trailing zeros: 1f prints 1, 0.5f prints 0.5 and 1f/3
    /// prints 0.33.
    /// </summary>
    private static string Number(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
}
