/*
 * Second ship scene: the frozen player walks to the walkTo node, talks, steps back, turns and
 * talks again. The fadeout flag is switched on, off and on again between the remaining lines.
 * Finally the player walks far left, cut is set, and OnEnd teleports the player to INTERLUDE-c.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes; 

[CustomEvent("LEVIATHAN/CS07_SHIP02")]
public class CS07_SHIP02 : LEVICutsceneEntity
{
    private Player Player;
    private BadelineDummy dummy;

    public CS07_SHIP02(EventTrigger trigger, Player player, string eventID) {
        Player = player;
    }

    public override void OnBegin(Level level) {
        base.OnBegin(level);
        Add(new Coroutine(BeginCoroutine(level)));
    }
    public override void OnEnd(Level level) {
        base.OnEnd(level);
        Player.StateMachine.State = Player.StNormal;
        Scene.OnEndOfFrame += () => level.TeleportTo(Player, "INTERLUDE-c");
    }

    private IEnumerator BeginCoroutine(Level level) {
        Player.StateMachine.State = Player.StDummy;
        // ForceCameraUpdate keeps the camera following the player while the scripted walks move
        // it.
        Player.ForceCameraUpdate = true;
        dummy = new BadelineDummy(CutsceneNode.Find("spawnAbiel").Center);
        Scene.Add(dummy);
        dummy.Sprite.Play("idle");
        dummy.Sprite.FlipX = true;
        dummy.Hair.Color = Color.White;
        dummy.Floatness = 0f;
        level.Session.SetFlag("fadeout", false);
        level.Session.SetFlag("cut", false);

        yield return 3f;
        yield return Player.DummyWalkToExact((int)CutsceneNode.Find("walkTo").Center.X);
        yield return Textbox.Say("LEVIATHAN_SHIP02_A");
        // Player.Position.X is read when the call is made, so the player walks 64 pixels left of
        // wherever the previous walk stopped.
        yield return Player.DummyWalkTo(Player.Position.X - 64);
        yield return 1f;
        Player.Facing = Facings.Right;
        yield return 1f;
        yield return Textbox.Say("LEVIATHAN_SHIP02_B");
        level.Session.SetFlag("fadeout");
        yield return 6;
        yield return Textbox.Say("LEVIATHAN_SHIP02_C");
        level.Session.SetFlag("fadeout", false);
        yield return 6;
        yield return Textbox.Say("LEVIATHAN_SHIP02_D");
        level.Session.SetFlag("fadeout");
        // The player walks 540 pixels left while the fadeout flag is on; cut is set only after the
        // walk completes.
        yield return Player.DummyWalkTo(Player.Position.X - 540);


        level.Session.SetFlag("cut");
        yield return 1f;

        EndCutscene(level);
        yield break;
    }
}
