/*
 * Plays an ending over a fire sound. A dialogue runs alongside a 166-second wait, and then the
 * sound stops and the area is completed.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;

[CustomEvent("LEVIATHAN/CS15D_ENDINGC_PT2")]
public class CS15D_ENDINGC_PT2 : CutsceneEntity {
    Player Player;

    public CS15D_ENDINGC_PT2(EventTrigger trigger, Player player, string eventID) : base(true, false)
    {
        Player = player;
    }

    public override void OnBegin(Level level)
    {
        Player.StateMachine.State = Player.StDummy;

        Add(new Coroutine(Cutscene(level)));
    }

    public override void OnEnd(Level level)
    {
        // This completes the area when the cutscene ends before its coroutine does, for example on
        // a skip.
        level.CompleteArea(false, false);
    }

    public IEnumerator Cutscene(Level level)
    {
        // The dialogue gets its own coroutine, so the long wait below starts at once instead of
        // after the text.
        Add(new Coroutine(Textbox.Say("LEVIATHAN_ENDING_1_CAM2")));

        FMOD.Studio.EventInstance startEvent = Audio.Play("event:/grog_LEVIATHAN/fire");

        level.Session.SetFlag("cut", false);

        yield return 166f;

        Audio.Stop(startEvent);

        level.CompleteArea(false, false);
    }
}
