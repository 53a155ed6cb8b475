/*
 * Freezes the player facing left next to a white-haired Badeline figure, then scripts a run across
 * five nodes with a jump at each of the first four. After a pause it shows one dialogue line and
 * returns control where the player stands.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;

[CustomEvent("LEVIATHAN/CS08_CSTART")]
public class CS08_CSTART : LEVICutsceneEntity
{

    private Player Player;
    private BadelineDummy dummy;

    public CS08_CSTART(EventTrigger trigger, Player player, string eventID) {
        Player = player;
    }

    public override void OnBegin(Level level) {
        base.OnBegin(level);
        Add(new Coroutine(BeginCoroutine(level)));
    }
    public override void OnEnd(Level level) {
        base.OnEnd(level);
        Player.StateMachine.State = Player.StNormal;
    }

    private IEnumerator BeginCoroutine(Level level) {
        Player.StateMachine.State = Player.StDummy;
        Player.Facing = Facings.Left;
        dummy = new BadelineDummy(CutsceneNode.Find("spawnAbiel").Center);
        Scene.Add(dummy);
        dummy.Sprite.Play("idle");
        dummy.Hair.Color = Color.White;
        dummy.Floatness = 0f;
        Player.ForceCameraUpdate = true;
        yield return Player.DummyWalkToExact((int) CutsceneNode.Find("walkTo").Center.X);
        // Jump starts the leap, and AutoJump with AutoJumpTimer holds it as if the button were
        // pressed for that many seconds. A value of 0.1 gives a short hop, while the walk toward
        // the next node carries the player forward through the air.
        Player.Jump(true, true);
        Player.AutoJump = true;
        Player.AutoJumpTimer = 0.1f;
        yield return Player.DummyWalkToExact((int)CutsceneNode.Find("walkTo1").Center.X);
        Player.Jump(true, true);
        Player.AutoJump = true;
        // This jump is held for 0.25 seconds, so it rises higher than the other three.
        Player.AutoJumpTimer = 0.25f;
        yield return Player.DummyWalkToExact((int)CutsceneNode.Find("walkTo2").Center.X);
        Player.Jump(true, true);
        Player.AutoJump = true;
        Player.AutoJumpTimer = 0.1f;
        yield return Player.DummyWalkToExact((int)CutsceneNode.Find("walkTo3").Center.X);
        Player.Jump(true, true);
        Player.AutoJump = true;
        Player.AutoJumpTimer = 0.1f;
        yield return Player.DummyWalkToExact((int)CutsceneNode.Find("walkTo4").Center.X);
        yield return 1.5f;
        yield return Textbox.Say("LEVIATHAN_CSTART_A");
        yield return null;
        EndCutscene(level);
        yield break;
    }
}
