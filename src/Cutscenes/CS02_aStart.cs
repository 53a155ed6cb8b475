/*
 * Short start-of-section scene: freezes the player facing left and places a white-haired Badeline
 * figure at spawnAbiel with its sprite flipped. It then waits two seconds, shows one dialogue line
 * and hands control back. Unlike the intro it does not teleport; OnEnd only restores the normal
 * state.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;

[CustomEvent("LEVIATHAN/CS02_ASTART")]
public class CS02_ASTART : LEVICutsceneEntity
{

    private Player Player;
    private BadelineDummy dummy;

    public CS02_ASTART(EventTrigger trigger, Player player, string eventID) {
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
        // Frozen in the dummy state so the player cannot walk away while the dialogue runs.
        Player.StateMachine.State = Player.StDummy;
        Player.Facing = Facings.Left;
        dummy = new BadelineDummy(CutsceneNode.Find("spawnAbiel").Center);
        Scene.Add(dummy);
        dummy.Sprite.Play("idle");
        dummy.Sprite.FlipX = true;
        dummy.Hair.Color = Color.White;
        dummy.Floatness = 0f;
        yield return 2f;
        yield return Textbox.Say("LEVIATHAN_ASTART_A");
        // One frame passes after the textbox closes before the scene ends.
        yield return null;
        EndCutscene(level);
        yield break;
    }
}
