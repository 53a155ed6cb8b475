/*
 * Two cutscene entities, registered as custom events, script ending scenes with the player and the
 * level's one BadelineDummy, using dialog, walks, sounds and session flags such as cut, whiteout
 * and breakdown. CS15_ENDINGA runs a single linear coroutine and then teleports the player to
 * INTERLUDE-ea at the end of the frame. CS16_INTERACT keeps an interaction count in the session
 * counter "interactCounter". Below 8 it shows one line chosen by the count; at 8 or more it offers
 * a choice between EndingB, which completes the area, and EndingC, which ends in a teleport to
 * INTERLUDE-eb. OnEnd runs after EndCutscene and reads the flags that the coroutine set
 * beforehand.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using Monocle;
using Celeste.Mod.LuaCutscenes;
using System.Linq;
using FMOD.Studio;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;


/// <summary>
/// Plays the first ending. The constructor keeps only the player and ignores the trigger and event
/// ID.
/// </summary>
[CustomEvent("LEVIATHAN/CS15_ENDINGA")]
public class CS15_ENDINGA : LEVICutsceneEntity
{
    private Player Player;
    private BadelineDummy dummy;

    public CS15_ENDINGA(EventTrigger trigger, Player player, string eventID)
    {
        Player = player;
    }

    public override void OnBegin(Level level)
    {
        base.OnBegin(level);
        Add(new Coroutine(BeginCoroutine(level)));
    }

    public override void OnEnd(Level level)
    {
        base.OnEnd(level);
        Player.StateMachine.State = Player.StNormal;
        // The teleport is queued on OnEndOfFrame so the room change runs after the current update,
        // not inside OnEnd. Ambience goes back to full here because the coroutine muted it just
        // before ending.
        level.OnEndOfFrame += (() =>
        {
            level.Session.Audio.AmbienceVolume = 1f;
            level.TeleportTo(Player, "INTERLUDE-ea");
        });
    }

    private IEnumerator BeginCoroutine(Level level)
    {
        Player.StateMachine.State = Player.StDummy;
        // Single() throws unless the level holds exactly one BadelineDummy, so the room must
        // contain exactly one.
        dummy = level.Entities.OfType<BadelineDummy>().Single();

        yield return Textbox.Say("LEVIATHAN_ENDING_1_A");

        Coroutine dummyWalk;
        // The dummy's walk and the camera dialog run as child coroutines alongside the player's
        // walk below. dummyWalk is kept so the loop further down can wait for it.
        Add(dummyWalk = new Coroutine(dummy.WalkTo(CutsceneNode.Find("AbielWalkToE").X)));
        Add(new Coroutine(Textbox.Say("LEVIATHAN_ENDING_1_CAM")));
        dummy.Sprite.FlipX = false;

        yield return Player.DummyWalkTo(CutsceneNode.Find("WalkToE").X);
        Player.Facing = Facings.Right;

        // The player's walk may finish first, so this waits each frame until the dummy has also
        // arrived.
        while (!dummyWalk.Finished)
        {
            yield return null;
        }
        yield return 0.5f;

        yield return dummy.WalkTo(CutsceneNode.Find("AbielWalkToE_2").X);
        yield return 1f;

        Audio.Play("event:/char/madeline/backpack_drop");
        yield return 0.3f;
        level.Session.SetFlag("offeringPlaced");
        yield return 0.3f;

        yield return dummy.WalkTo(CutsceneNode.Find("AbielWalkToE").X);
        yield return 0.5f;

        yield return Textbox.Say("LEVIATHAN_ENDING_1_B");
        yield return dummy.WalkTo(dummy.Position.X - 8f);
        dummy.Sprite.Play("lookUp");

        yield return 1f;

        yield return Textbox.Say("LEVIATHAN_ENDING_1_C");

        level.Session.SetFlag("cut");
        yield return 1f;
        level.Session.SetFlag("redFlash");

        Audio.Play("event:/grog_LEVIATHAN/pistol", dummy.Center);
        level.Session.SetFlag("bloodstain");

        yield return 2f;

        yield return Textbox.Say("LEVIATHAN_ENDING_1_D");

        Player.DummyAutoAnimate = false;
        Player.Sprite.Play("tired");

        level.Session.SetFlag("cut", false);
        // The bells instance is kept so its distortion parameter can be raised step by step (1, 3,
        // 5, 10) and the sound stopped before the cutscene ends.
        EventInstance bells = Audio.Play("event:/grog_LEVIATHAN/bells", dummy.Center);
        level.Session.SetFlag("breakdown");

        yield return 2f;

        yield return Textbox.Say("LEVIATHAN_ENDING_1_D2");

        Player.Position.X--;
        Player.Sprite.Play("faint");
        yield return dummy.WalkTo(CutsceneNode.Find("AbielWalkToE_2").X);
        bells.setParameterValue("distortion", 1);
        yield return 0.5f;

        bells.setParameterValue("distortion", 3);
        dummy.Sprite.Play("jumpSlow");
        // This moves the dummy toward a point 24 px above AbielWalkToE_3's center. The step per
        // frame is (dummy.Y - node3.Y + 16) * dt * 3, so the rise slows as the dummy climbs. For
        // example, 40 px below the node at 60 fps gives 56 * 3 / 60 ≈ 2.8 px. The loop stops once
        // the dummy's Y is above AbielWalkToE_2's Y minus 16.
        while (dummy.Position.Y > CutsceneNode.Find("AbielWalkToE_2").Y - 16)
        {
            dummy.Position = Calc.Approach(dummy.Position, CutsceneNode.Find("AbielWalkToE_3").Center - 24f * Vector2.UnitY, (dummy.Position.Y - CutsceneNode.Find("AbielWalkToE_3").Y + 16) * Engine.DeltaTime * 3f);
            yield return null;
        }
        // After the rise the dummy is nudged down one pixel on each of two frames before it
        // returns to idle.
        dummy.Position.Y++;

        yield return null;
        dummy.Position.Y++;
        dummy.Sprite.Play("idle");
        dummy.Sprite.FlipX = true;
        bells.setParameterValue("distortion", 5);

        yield return 1f;

        yield return Textbox.Say("LEVIATHAN_ENDING_1_E");

        level.Session.SetFlag("whiteout");
        bells.setParameterValue("distortion", 10);
        yield return 5f;

        level.Session.SetFlag("whiteout", false);
        level.Session.SetFlag("cut");
        // Ambience is muted and the bells are stopped before the last pause; OnEnd restores the
        // volume.
        level.Session.Audio.AmbienceVolume = 0;
        Audio.Stop(bells);
        yield return 3f;
        EndCutscene(level);
        yield break;
    }
}

/// <summary>
/// Handles repeated interactions. It can come from an event trigger or be built from entity data,
/// in which case the player and trigger stay null.
/// </summary>
[CustomEvent("LEVIATHAN/CS16_INTERACT")]
public class CS16_INTERACT : CutsceneEntity
{
    private Player Player;
    private BadelineDummy dummy;
    /// <summary>
    /// endScene and teleport are set by Cutscene before it branches, and OnEnd reads them to decide
    /// whether to complete the area or queue a teleport.
    /// </summary>
    private bool endScene = false;
    private bool teleport = false;

    private EventTrigger trigger;

    public CS16_INTERACT(EventTrigger trigger, Player player, string eventID) : base(true, false)
    {
        Player = player;
        this.trigger = trigger;
    }

    public CS16_INTERACT(EntityData data, Vector2 offset) : base(true, false)
    {
    }

    public override void OnBegin(Level level)
    {
        // The player is null when the entity-data constructor was used, so it is looked up in the
        // tracker.
        if (Player == null) Player = level.Tracker.GetEntity<Player>();
        Add(new Coroutine(Cutscene(level)));
    }

    public override void OnEnd(Level level)
    {
        Player.StateMachine.State = Player.StNormal;
        // The counter goes up on every end, so successive interactions show INTERACT_0, INTERACT_1
        // and so on until it reaches 8.
        level.Session.SetCounter("interactCounter", level.Session.GetCounter("interactCounter") + 1);
        // Clearing triggered lets the same trigger start this cutscene again.
        if (trigger != null) trigger.triggered = false;

        if (endScene) level.CompleteArea();
        if (teleport) level.OnEndOfFrame += (() =>
        {
            level.TeleportTo(Player, "INTERLUDE-eb");
        });
    }

    public IEnumerator Cutscene(Level level)
    {
        Player.StateMachine.State = Player.StDummy;

        // At a count of 8 or more, the choice prompt replaces the numbered line.
        if (level.Session.GetCounter("interactCounter") >= 8)
        {
            yield return ChoicePrompt.Prompt("LEVIATHAN_ENDING_INTERACT_8", "LEVIATHAN_ENDING_INTERACT_9");
            // Choice 0 is the first option, LEVIATHAN_ENDING_INTERACT_8.
            if (ChoicePrompt.Choice == 0)
            {
                endScene = true;
                yield return EndingB(level);
            }
            else
            {
                teleport = true;
                yield return EndingC(level);
            }
            yield break;
        }

        // The dialog key is built from the count; a count of 3 gives
        // "LEVIATHAN_ENDING_INTERACT_3".
        yield return Textbox.Say("LEVIATHAN_ENDING_INTERACT_" + level.Session.GetCounter("interactCounter"));
        EndCutscene(level);
    }

    /// <summary>
    /// Ends by calling level.CompleteArea itself after the final whiteout, rather than by calling
    /// EndCutscene.
    /// </summary>
    public IEnumerator EndingB(Level level)
    {
        dummy = level.Entities.OfType<BadelineDummy>().Single();

        Player.DummyAutoAnimate = false;
        Player.Sprite.Play("lookUp");
        // This first bells instance is stopped when the whiteout clears, and the variable is later
        // reused for a second instance after the pistol sound.
        EventInstance bells = Audio.Play("event:/grog_LEVIATHAN/bells", dummy.Center);
        yield return 1f;
        level.Session.SetFlag("whiteout");

        Add(new Coroutine(Textbox.Say("LEVIATHAN_ENDING_1_CAM")));
        yield return 2f;

        dummy.Sprite.FlipX = false;
        yield return dummy.WalkTo(dummy.Position.X - 24);

        yield return 1f;

        level.Session.SetFlag("whiteout", false);
        Audio.Stop(bells);

        yield return Textbox.Say("LEVIATHAN_ENDING_2_A");

        Player.Sprite.Play("idle");
        Player.DummyAutoAnimate = true;

        // The player steps back 16 px as a parallel coroutine while the dummy walks at the speed
        // passed as WalkTo's second argument.
        Add(new Coroutine(Player.DummyWalkTo(Player.Position.X - 16, true)));
        yield return dummy.WalkTo(CutsceneNode.Find("AbielWalkToE").X, 128);

        yield return Textbox.Say("LEVIATHAN_ENDING_2_A2");

        yield return 1.5f;
        dummy.Sprite.FlipX = true;

        yield return dummy.WalkTo(CutsceneNode.Find("AbielWalkToE").X + 32);

        yield return 2f;

        yield return Textbox.Say("LEVIATHAN_ENDING_2_B");

        yield return Player.DummyWalkTo(Player.Position.X + 16);

        yield return Textbox.Say("LEVIATHAN_ENDING_2_B2");

        dummy.Sprite.FlipX = false;
        yield return dummy.WalkTo(CutsceneNode.Find("AbielWalkToE").X - 16, 48);

        yield return Textbox.Say("LEVIATHAN_ENDING_2_C");

        yield return dummy.WalkTo(CutsceneNode.Find("AbielWalkToE").X + 32, 48);
        level.Session.SetFlag("breakdown");
        yield return 1f;

        yield return Textbox.Say("LEVIATHAN_ENDING_2_D");

        // The dummy's walk runs alongside the next dialog instead of blocking it.
        Add(new Coroutine(dummy.WalkTo(CutsceneNode.Find("AbielWalkToE").X, 72)));

        yield return Textbox.Say("LEVIATHAN_ENDING_2_E");

        dummy.Sprite.Play("lookUp");

        yield return Textbox.Say("LEVIATHAN_ENDING_2_F");

        dummy.Sprite.Play("idle");
        level.Session.SetFlag("breakdown", false);
        yield return dummy.WalkTo(CutsceneNode.Find("AbielWalkToE3").X, 24);

        yield return Textbox.Say("LEVIATHAN_ENDING_2_G");

        yield return dummy.WalkTo(CutsceneNode.Find("spawnAbielB").X, 24);

        yield return Textbox.Say("LEVIATHAN_ENDING_2_H");

        level.Session.SetFlag("cut");
        yield return 1f;
        level.Session.SetFlag("redFlash");

        Audio.Play("event:/grog_LEVIATHAN/pistol", dummy.Center);

        yield return 1f;

        bells = Audio.Play("event:/grog_LEVIATHAN/bells", dummy.Center);
        Audio.Play("event:/grog_LEVIATHAN/splash", dummy.Center);

        yield return 3f;
        bells.setParameterValue("distortion", 10);
        level.Session.SetFlag("whiteout");
        yield return 10f;

        level.CompleteArea();
        yield break;
    }

    /// <summary>
    /// The third ending plays a fire sound and the staged Fire flags, then ends through
    /// EndCutscene. OnEnd then sees teleport set and sends the player to INTERLUDE-eb.
    /// </summary>
    public IEnumerator EndingC(Level level)
    {
        dummy = level.Entities.OfType<BadelineDummy>().Single();

        Add(new Coroutine(Textbox.Say("LEVIATHAN_ENDING_3_CAM")));

        yield return Player.DummyWalkTo(CutsceneNode.Find("AbielWalkToE_2").X);
        yield return 1f;

        EventInstance fire = Audio.Play("event:/grog_LEVIATHAN/fire", dummy.Center);
        yield return 1f;

        // Fire runs in parallel, so the flame flags keep advancing while the player walks and
        // talks.
        Add(new Coroutine(Fire(level)));
        yield return 1f;

        yield return Player.DummyWalkTo(CutsceneNode.Find("spawnAbielB").X - 16f);
        yield return 1f;

        yield return Textbox.Say("LEVIATHAN_ENDING_3_A");

        dummy.Sprite.FlipX = false;

        yield return Textbox.Say("LEVIATHAN_ENDING_3_B");

        yield return Player.DummyWalkTo(Player.Position.X - 32);

        yield return Textbox.Say("LEVIATHAN_ENDING_3_C");

        yield return dummy.WalkTo(dummy.Position.X - 32);

        yield return Textbox.Say("LEVIATHAN_ENDING_3_D");

        Player.DummyAutoAnimate = false;
        Player.Sprite.Play("lookUp");

        yield return 2f;

        yield return Textbox.Say("LEVIATHAN_ENDING_3_E");

        level.Session.SetFlag("whiteout");

        yield return 6f;

        level.Session.SetFlag("cut");
        // The fire sound is stopped together with the cut flag, once the whiteout has held for 6
        // s.
        Audio.Stop(fire);
        level.Session.SetFlag("whiteout", false);

        yield return 2f;

        // OnEnd queues the teleport, as teleport is set, and puts the player back in the normal state.
        EndCutscene(level);
        yield break;
    }

    /// <summary>
    /// Sets flame0 through flame5 in order: 2 s after the first, then 1 s apart, for 7 s in all. No
    /// flag is cleared here.
    /// </summary>
    public IEnumerator Fire(Level level)
    {
        level.Session.SetFlag("flame0");
        yield return 2f;
        level.Session.SetFlag("flame1");
        yield return 1f;
        level.Session.SetFlag("flame2");
        yield return 1f;
        level.Session.SetFlag("flame3");
        yield return 1f;
        level.Session.SetFlag("flame4");
        yield return 1f;
        level.Session.SetFlag("flame5");
        yield return 1f;

        yield break;
    }
}
