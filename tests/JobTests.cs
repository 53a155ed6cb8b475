using System;
using System.IO;
using System.Linq;
using Celeste;
using LEVIATHANcutscenes.Start;
using Xunit;

// The host's state is static (the current scene, standard input and output): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LEVIATHANcutscenes.Tests;

public class JobTests {
    /// <summary>Runs the events through the example, as its start command does, with the given standard input.</summary>
    private static (Level level, Player player, string[] lines) Run(string input, params string[] words) {
        TextWriter console = Console.Out;
        StringWriter output = new();
        Console.SetOut(output);
        Console.SetIn(new StringReader(input));
        try {
            Level level = Example.Run(words);
            return (level, level.Tracker.GetEntity<Player>(), output.ToString().Split('\n').Select(l => l.Trim()).ToArray());
        } finally {
            Console.SetOut(console);
        }
    }

    [Fact]
    public void IntroEndsInTheFirstInterludeWithTheAmbienceSilenced() {
        (Level level, Player player, _) = Run("", "CS01_Intro");

        Assert.Equal("INTERLUDE-a", level.Session.Level);
        Assert.Equal(Player.StNormal, player.StateMachine.State);
        Assert.Equal(0f, level.Session.Audio.Ambience.Parameters[0].Value);
    }
}
