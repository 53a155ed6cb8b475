/*
 * Each test runs mod events through Example.Run with standard output captured and a fixed text as
 * standard input. It then turns the printed lines into a time-stamped transcript and checks what
 * was printed, in what order, how often and how far apart, along with the level's final state.
 * Result keeps both the parsed transcript and every raw line, so lines printed without a time,
 * such as the loader's lines and the per-event summaries, can still be checked. Node reads
 * positions through Engine.Scene, which Example.Run points at the newest level, so it must be
 * called after the run it refers to.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Celeste;
using Celeste.Mod.LEVIATHANcutscenes;
using LEVIATHANcutscenes.Start;
using Microsoft.Xna.Framework;
using Xunit;

// The host's state is static (the current scene, standard input and output): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LEVIATHANcutscenes.Tests;

/// <summary>One test a job of the mod, each run through the example as its start command runs it.</summary>
public class JobTests {
    private record Result(Level Level, Player Player, (float Time, string What)[] Transcript, string[] Lines) {
        /// <summary>
        /// Single throws unless exactly one dummy is in the level, so this only serves runs that
        /// leave one.
        /// </summary>
        public BadelineDummy Dummy => Level.Entities.OfType<BadelineDummy>().Single();
        public int Count(string what) => Transcript.Count(e => e.What == what);
        /// <summary>
        /// Gives the time of the first matching line, to the two decimals it was printed with.
        /// First throws when the line is missing, which fails the test.
        /// </summary>
        public float Time(string what) => Transcript.First(e => e.What == what).Time;
        public string[] Said => Transcript.Where(e => e.What.StartsWith("says ")).Select(e => e.What[5..]).ToArray();

        /// <summary>Each of the lines is printed, in this order (others may come between).</summary>
        public void InOrder(params string[] expected) {
            int at = 0;
            foreach (string what in expected) {
                // Each search starts just past the previous match, so a repeated line must be
                // printed again later: InOrder(a, b, a) needs a second a after b.
                at = Array.FindIndex(Transcript, at, e => e.What == what);
                Assert.True(at >= 0, $"'{what}' is not printed in its place");
                at++;
            }
        }
    }

    private static Result Run(string input, params string[] words) {
        TextWriter console = Console.Out;
        StringWriter output = new();
        Console.SetOut(output);
        // ChoicePrompt reads its option from this input. An empty string gives no line, so the
        // first option is taken.
        Console.SetIn(new StringReader(input));
        try {
            Level level = Example.Run(words);
            // Trimming drops any carriage return and the padding Transcript puts before the time.
            // Only lines whose first word is a number become transcript entries: "   2.50 flag cut
            // on" gives (2.5, "flag cut on"), while the loaded, unloaded and "after" lines stay
            // only in Lines.
            string[] lines = output.ToString().Split('\n').Select(l => l.Trim()).ToArray();
            (float, string)[] transcript = lines
                .Select(l => l.Split(' ', 2))
                .Where(p => p.Length == 2 && float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                .Select(p => (float.Parse(p[0], CultureInfo.InvariantCulture), p[1])).ToArray();
            // The player is looked up rather than returned by Example.Run; GetEntity gives the
            // first Player in the level.
            return new Result(level, level.Tracker.GetEntity<Player>(), transcript, lines);
        } finally {
            Console.SetOut(console);
        }
    }

    private static Vector2 Node(string name) => CutsceneNode.Find(name).Position;

    private static void EndsNormal(Result result, string room) {
        Assert.Equal(room, result.Level.Session.Level);
        Assert.Equal(Player.StNormal, result.Player.StateMachine.State);
    }

    [Fact]
    public void LoaderLoadsTheModuleWithItsOwnTypes() {
        Result result = Run("");

        Assert.NotNull(LEVIATHANcutscenesModule.Instance);
        Assert.IsType<LEVIATHANcutscenesModuleSettings>(LEVIATHANcutscenesModule.Settings);
        Assert.IsType<LEVIATHANcutscenesModuleSession>(LEVIATHANcutscenesModule.Session);
        Assert.IsType<LEVIATHANcutscenesModuleSaveData>(LEVIATHANcutscenesModule.SaveData);
        // The stubbed logger prints with a time, so its line is in the transcript. The loaded and
        // unloaded lines are printed without a time and appear only in Lines.
        Assert.Contains(result.Transcript, e => e.What.StartsWith("log level LEVIATHANcutscenesModule "));
        Assert.Contains(result.Lines, l => l.StartsWith("loaded LEVIATHANcutscenesModule"));
        Assert.Contains("unloaded LEVIATHANcutscenesModule", result.Lines);
    }

    [Fact]
    public void IntroEndsInTheFirstInterludeWithTheAmbienceSilenced() {
        Result result = Run("", "CS01_Intro");

        Assert.Equal(Node("spawnAbiel"), result.Dummy.Position);
        Assert.Equal(new[] { "LEVIATHAN_INTRO00_A", "LEVIATHAN_INTRO00_B", "LEVIATHAN_INTRO00_C", "LEVIATHAN_INTRO00_D" }, result.Said);
        // Parameters[0] is the wind parameter that the example lays out at 1.
        Assert.Equal(0f, result.Level.Session.Audio.Ambience.Parameters[0].Value);
        Assert.True(result.Level.Session.GetFlag("cut"));
        EndsNormal(result, "INTERLUDE-a");
    }

    [Fact]
    public void AStartTurnsBothToFaceEachOtherBeforeTheLine() {
        Result result = Run("", "CS02_ASTART");

        Assert.Equal(Facings.Left, result.Player.Facing);
        Assert.True(result.Dummy.Sprite.FlipX);
        Assert.True(result.Time("says LEVIATHAN_ASTART_A") >= 2f);
        EndsNormal(result, "start");
    }

    [Theory]
    [InlineData("CS03_AEND", "SHIP-a")]
    [InlineData("CS06_BEND", "SHIP-b")]
    [InlineData("CS09_CEND", "SHIP-c00")]
    public void AreaEndsFadeThenCutThenTeleport(string name, string room) {
        Result result = Run("", name);

        // Time takes the first matching lines, so the cut must follow the fade by six seconds or
        // more.
        Assert.True(result.Time("flag cut on") - result.Time("flag fadeout on") >= 6f);
        result.InOrder("flag fadeout on", "flag cut on", $"teleport to {room}");
        EndsNormal(result, room);
    }

    [Fact]
    public void Ship1ClearsTheOldFadeBeforeItsLine() {
        Result result = Run("", "CS04_SHIP01");

        result.InOrder("Player plays asleep", "flag fadeout off", "flag cut off", "says LEVIATHAN_SHIP_01",
            "flag fadeout on", "flag cut on", "teleport to INTERLUDE-b");
        EndsNormal(result, "INTERLUDE-b");
    }

    [Fact]
    public void BStartChangesTheCompanionsPoseBetweenLines() {
        Result result = Run("", "CS05_BSTART");

        result.InOrder("says LEVIATHAN_BSTART_A", "BadelineDummy plays lookUp", "says LEVIATHAN_BSTART_B",
            "BadelineDummy plays idle", "says LEVIATHAN_BSTART_C");
        EndsNormal(result, "start");
    }

    [Fact]
    public void Ship2WalksOnAndAwayUnderTheFade() {
        Result result = Run("", "CS07_SHIP02");

        // walkTo stands at 64, so the player ends at 64 - 64 - 540 = -540.
        Assert.Equal(Node("walkTo").X - 64 - 540, result.Player.X);
        result.InOrder("says LEVIATHAN_SHIP02_A", "says LEVIATHAN_SHIP02_B", "flag fadeout on", "says LEVIATHAN_SHIP02_C",
            "flag fadeout off", "says LEVIATHAN_SHIP02_D", "flag fadeout on", "flag cut on");
        EndsNormal(result, "INTERLUDE-c");
    }

    [Fact]
    public void CStartJumpsAlongTheNodes() {
        Result result = Run("", "CS08_CSTART");

        // walkTo4 is laid out at x = 288.
        Assert.Equal(4, result.Count("Player jumps"));
        Assert.Equal(Node("walkTo4").X, result.Player.X);
        Assert.Equal(new[] { "LEVIATHAN_CSTART_A" }, result.Said);
        EndsNormal(result, "start");
    }

    [Fact]
    public void Ship3ShootsTheFigureThatWalkedIn() {
        Result result = Run("", "CS10_SHIP03");

        Assert.Equal(4, result.Transcript.Count(e => e.What.StartsWith("mini textbox LEVIATHAN_SHIP03_CHATTER_")));
        Assert.True(result.Count("sound event:/char/badeline/footstep") >= 2);
        string shot = "sound event:/grog_LEVIATHAN/pistol";
        // Each of the three shots must follow a red flash of its own, since InOrder needs a fresh
        // match for each repeat.
        result.InOrder("flag redFlash on", shot, "flag redFlash on", shot, "flag redFlash on", shot);
        // The figure is told apart from other dummies by its dead animation; walkToB puts it at x
        // = 64.
        BadelineDummy figure = result.Level.Entities.OfType<BadelineDummy>().Single(d => d.Sprite.CurrentAnimationID == "dead");
        Assert.Equal(Node("walkToB").X, figure.X);
        Assert.Equal(new[] { "LEVIATHAN_SHIP03_A", "LEVIATHAN_SHIP03_B", "LEVIATHAN_SHIP03_C" }, result.Said);
        Assert.False(result.Level.Session.GetFlag("cut"));
        EndsNormal(result, "INTERLUDE-d");
    }

    [Fact]
    public void DStartBreaksDownOnlyDuringItsLine() {
        Result result = Run("", "CS11_DSTART");

        string sound = "sound event:/grog_LEVIATHAN/breakdown";
        result.InOrder("Player plays runStumble", "flag breakdown on", sound, "says LEVIATHAN_DSTART_B",
            "flag breakdown off", $"{sound} stopped", "says LEVIATHAN_DSTART_C");
        // walkTo at 64 plus 16 puts the player at x = 80.
        Assert.Equal(Node("walkTo").X + 16, result.Player.X);
        EndsNormal(result, "start");

        // Skipped while DSTART_B is shown, the breakdown still ends.
        float skipAt = result.Time("says LEVIATHAN_DSTART_B") + 0.01f;
        // With a single event, the cue clock starts at level time 0, so transcript times and cue
        // times match. The printed time is within 0.005 of the real one, so adding 0.01 keeps the
        // skip off the frame that printed the line. The next frame, about 0.0167 s later, is past
        // that mark, so the skip lands while DSTART_B is shown.
        Result skipped = Run("", "CS11_DSTART", "skip@" + skipAt.ToString(CultureInfo.InvariantCulture));

        skipped.InOrder(sound, "says LEVIATHAN_DSTART_B", "skipped CS11_DSTART", "flag breakdown off", $"{sound} stopped");
        Assert.False(skipped.Level.Session.GetFlag("breakdown"));
        EndsNormal(skipped, "start");
    }

    [Fact]
    public void DEndCollapsesInFourWalks() {
        Result result = Run("", "CS12_DEND");

        result.InOrder("Player plays walkSlow", "Player plays tired", "Player plays walkSlower", "Player plays tired",
            "Player plays walkSlowest", "Player plays tired", "Player plays walkSlowester", "Player plays tired",
            "Player plays faint", "says LEVIATHAN_DEND_CAM", "flag fadeout on", "says LEVIATHAN_DEND", "flag cut on");
        // collapseD is laid out at x = 120.
        Assert.Equal(Node("collapseD").X, result.Player.X);
        EndsNormal(result, "SHIP-d00");
    }

    [Fact]
    public void Ship4CompanionTendsTheFires() {
        Result result = Run("", "CS13_SHIP04");

        Assert.Equal(3, result.Count("BadelineDummy plays duck"));
        result.InOrder("BadelineDummy plays duck", "flag firestarter on", "flag fadeout on", "teleport to SHIP-d01");
        // The companion must end at x = -24, where the spawnAbiel node is laid out.
        Assert.Equal(Node("spawnAbiel").X, result.Dummy.X);
        EndsNormal(result, "SHIP-d01");
    }

    [Theory]
    [InlineData("CS13_SHIP04B", "SHIP-d02")]
    [InlineData("CS13_SHIP04C", "SHIP-d03")]
    [InlineData("CS13_SHIP04D", "SHIP-d04")]
    public void Ship4StillScenesFadeInAndOut(string name, string room) {
        Result result = Run("", name);

        // The span runs from the first fadeout off line to the first fadeout on line.
        Assert.True(result.Time("flag fadeout on") - result.Time("flag fadeout off") >= 6f);
        EndsNormal(result, room);
    }

    [Fact]
    public void Ship4EDriftsAllThreeLeft() {
        Result result = Run("", "CS13_SHIP04E");

        Decal decal = result.Level.Entities.OfType<Decal>().Single();
        // The decal sits at y = -24, so the companion must end at y = 0. The player's range is -17
        // to -15 and the companion's is -105 to -103: about 80 left of walkTo and spawnAbiel.
        Assert.Equal(decal.Y + 24, result.Dummy.Y);
        Assert.InRange(result.Player.X, Node("walkTo").X - 81, Node("walkTo").X - 79);
        Assert.InRange(result.Dummy.X, Node("spawnAbiel").X - 81, Node("spawnAbiel").X - 79);
        result.InOrder("Player plays tired", "flag fadeout off", "flag fadeout on", "flag cut on");
        EndsNormal(result, "INTERLUDE-e");
    }

    [Fact]
    public void EStartPlayedToItsEndAgainstSkipped() {
        // flag:MoveEnd@3 sets MoveEnd three seconds into the event; skip@2 below skips the
        // cutscene two seconds in.
        Result played = Run("", "CS14_ESTART", "flag:MoveEnd@3");

        played.InOrder("flag MoveEnd on", "BadelineDummy plays walk", "says LEVIATHAN_ESTART");
        Assert.Empty(played.Level.Entities.OfType<BadelineDummy>());
        Assert.Equal(96, played.Player.X);
        Assert.Equal(0, played.Count("flag move off"));
        EndsNormal(played, "start");

        Result skipped = Run("", "CS14_ESTART", "skip@2");

        Assert.Empty(skipped.Said);
        Assert.Equal(Node("skipPosition"), skipped.Player.Position);
        Assert.Equal(1, skipped.Count("flag move off"));
        Assert.Empty(skipped.Level.Entities.OfType<BadelineDummy>());
        EndsNormal(skipped, "start");
    }

    [Fact]
    public void SpawnPlacesOneCompanionAndEndsAtOnce() {
        Result result = Run("", "CS15B_SPAWNABIEL");

        Assert.Equal(Node("spawnAbielB"), result.Dummy.Position);
        Assert.True(result.Dummy.Sprite.FlipX);
        Assert.Equal(result.Time("begun CS15B_SPAWNABIEL"), result.Time("ended CS15B_SPAWNABIEL"));
    }

    [Fact]
    public void EndingARaisesTheCompanionAndRestoresTheAmbienceAtTheTeleport() {
        Result result = Run("", "CS15B_SPAWNABIEL", "CS15_ENDINGA");

        string bells = "sound event:/grog_LEVIATHAN/bells";
        result.InOrder("says LEVIATHAN_ENDING_1_A", "flag offeringPlaced on", "says LEVIATHAN_ENDING_1_B", "says LEVIATHAN_ENDING_1_C",
            "flag redFlash on", "flag bloodstain on", "says LEVIATHAN_ENDING_1_D", "flag breakdown on",
            $"{bells} distortion = 1", $"{bells} distortion = 3", "BadelineDummy plays jumpSlow", $"{bells} distortion = 5",
            "says LEVIATHAN_ENDING_1_E", "flag whiteout on", $"{bells} distortion = 10", "flag whiteout off",
            "ambience volume 0", $"{bells} stopped", "ambience volume 1", "teleport to INTERLUDE-ea");
        // AbielWalkToE_2 is at y = 0, so the companion's y must end below -12.
        Assert.True(result.Dummy.Y < Node("AbielWalkToE_2").Y - 12);
        EndsNormal(result, "INTERLUDE-ea");
    }

    [Fact]
    public void EndingAPart2CompletesTheArea() {
        Result result = Run("", "CS15C_ENDINGA_PT2");

        result.InOrder("Player plays faint", "flag cut off", "flag fadeout on", "area completed");
        Assert.True(result.Level.Completed);
    }

    [Fact]
    public void EndingCPart2BurnsThenCompletesTheArea() {
        Result result = Run("", "CS15D_ENDINGC_PT2");

        Assert.Equal(new[] { "LEVIATHAN_ENDING_1_CAM2" }, result.Said);
        string fire = "sound event:/grog_LEVIATHAN/fire";
        // 166 s of fire fits within the example's 600 s limit per event.
        Assert.True(result.Time($"{fire} stopped") - result.Time(fire) >= 166f);
        Assert.True(result.Level.Completed);
    }

    [Fact]
    public void InteractionsCountVisitsAndLeaveTheTriggerReady() {
        Result result = Run("", Enumerable.Repeat("CS16_INTERACT", 8).ToArray());

        Assert.Equal(Enumerable.Range(0, 8).Select(n => $"LEVIATHAN_ENDING_INTERACT_{n}"), result.Said);
        Assert.Equal(8, result.Level.Session.GetCounter("interactCounter"));
        // Each run gets a fresh EventTrigger, so a trigger left triggered would not stop the next
        // run; only this check catches it.
        Assert.All(result.Level.Entities.OfType<EventTrigger>(), trigger => Assert.False(trigger.triggered));
        EndsNormal(result, "start");
    }

    /// <summary>
    /// The companion is placed first, then nine interactions follow in the same level; the choice
    /// text is the standard input line that ChoicePrompt reads.
    /// </summary>
    private static Result NinthInteraction(string choice) =>
        Run(choice, new[] { "CS15B_SPAWNABIEL" }.Concat(Enumerable.Repeat("CS16_INTERACT", 9)).ToArray());

    [Fact]
    public void NinthInteractionsFirstOptionLeadsToEndingB() {
        Result result = NinthInteraction("0");

        result.InOrder("choice LEVIATHAN_ENDING_INTERACT_8 / LEVIATHAN_ENDING_INTERACT_9", "chose 0: LEVIATHAN_ENDING_INTERACT_8",
            "says LEVIATHAN_ENDING_2_A", "says LEVIATHAN_ENDING_2_B", "says LEVIATHAN_ENDING_2_C", "says LEVIATHAN_ENDING_2_D",
            "says LEVIATHAN_ENDING_2_E", "says LEVIATHAN_ENDING_2_F", "says LEVIATHAN_ENDING_2_G", "says LEVIATHAN_ENDING_2_H",
            "sound event:/grog_LEVIATHAN/pistol", "sound event:/grog_LEVIATHAN/bells", "sound event:/grog_LEVIATHAN/splash",
            "flag whiteout on", "area completed");
        Assert.True(result.Level.Completed);
    }

    [Fact]
    public void NinthInteractionsSecondOptionLeadsToEndingC() {
        Result result = NinthInteraction("1");

        result.InOrder("chose 1: LEVIATHAN_ENDING_INTERACT_9", "says LEVIATHAN_ENDING_3_CAM", "sound event:/grog_LEVIATHAN/fire",
            "says LEVIATHAN_ENDING_3_A", "says LEVIATHAN_ENDING_3_B", "says LEVIATHAN_ENDING_3_C", "says LEVIATHAN_ENDING_3_D",
            "says LEVIATHAN_ENDING_3_E", "flag whiteout on", "flag cut on", "teleport to INTERLUDE-eb");
        Assert.All(Enumerable.Range(0, 6), n => Assert.True(result.Level.Session.GetFlag($"flame{n}")));
        Assert.False(result.Level.Completed);
        Assert.Equal(1, result.Count("teleport to INTERLUDE-eb"));
        EndsNormal(result, "INTERLUDE-eb");
    }

    [Fact]
    public void PlayedScenesEndAtOnceButStillRunTheirOnEnd() {
        // Each scene runs twice in one level. The counts below require each second run to say none
        // of its lines, yet still teleport and end again.
        Result result = Run("", "CS01_Intro", "CS01_Intro", "CS02_ASTART", "CS02_ASTART");

        Assert.Equal(1, result.Count("says LEVIATHAN_INTRO00_A"));
        Assert.Equal(1, result.Count("says LEVIATHAN_ASTART_A"));
        Assert.Equal(2, result.Count("teleport to INTERLUDE-a"));
        Assert.Equal(2, result.Count("ended CS02_ASTART"));
        Assert.Equal(2, result.Level.Entities.OfType<BadelineDummy>().Count());
        // state=0 is Player.StNormal, so every event must leave the player back in the normal
        // state.
        Assert.All(result.Lines.Where(l => l.StartsWith("after ")), l => Assert.Contains(" state=0 ", l));
    }
}
