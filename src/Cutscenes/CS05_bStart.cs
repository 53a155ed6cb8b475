/*
 * Start of the next section: the player is frozen facing left beside a white-haired Badeline
 * figure at spawnAbiel, and three dialogue lines play with pauses between them. OnEnd restores
 * control without any teleport.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;

[CustomEvent("LEVIATHAN/CS05_BSTART")]
public class CS05_BSTART : LEVICutsceneEntity
{

    private Player Player;
    private BadelineDummy dummy;

    public CS05_BSTART(EventTrigger trigger, Player player, string eventID) {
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
        dummy.Sprite.FlipX = true;
        dummy.Hair.Color = Color.White;
        dummy.Floatness = 0f;
        // An int yield waits like a float, here for two seconds.
        yield return 2;
        yield return Textbox.Say("LEVIATHAN_BSTART_A");
        // The figure looks up for the second line and is set back to idle afterward.
        dummy.Sprite.Play("lookUp");
        yield return 1f;
        yield return Textbox.Say("LEVIATHAN_BSTART_B");
        dummy.Sprite.Play("idle");
        yield return 2f;
        yield return Textbox.Say("LEVIATHAN_BSTART_C");
        // A one-frame wait after the last textbox closes.
        yield return null;
        EndCutscene(level);
        yield break;
    }
}
