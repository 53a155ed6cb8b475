/*
 * Opening scene: freezes the player, spawns a white-haired Badeline figure at the spawnAbiel node,
 * plays four dialogue lines, then ends and sends the player to room INTERLUDE-a. OnBegin starts
 * the coroutine, and its EndCutscene call leads into OnEnd.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Linq;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes; 

[CustomEvent("LEVIATHAN/CS01_Intro")]
public class CS01_INTRO : LEVICutsceneEntity
{
    private Player Player;
    private BadelineDummy dummy;

    public CS01_INTRO(EventTrigger trigger, Player player, string eventID) {
        Player = player;
    }

    public override void OnBegin(Level level) {
        base.OnBegin(level);
        Add(new Coroutine(BeginCoroutine(level)));
    }
    public override void OnEnd(Level level) {
        base.OnEnd(level);
        Player.StateMachine.State = Player.StNormal;
        // The teleport is deferred to the end of the frame so the room change happens after the
        // current update, not during it.
        Scene.OnEndOfFrame += () => level.TeleportTo(Player, "INTERLUDE-a");
    }
    private IEnumerator BeginCoroutine(Level level) {
        // The dummy state freezes the player under script control until OnEnd restores the normal state.
        Player.StateMachine.State = Player.StDummy;
        dummy = new BadelineDummy(CutsceneNode.Find("spawnAbiel").Center);
        Scene.Add(dummy);
        dummy.Sprite.Play("idle");
        dummy.Hair.Color = Color.White;
        // Floatness 0 keeps the figure standing still rather than hovering.
        dummy.Floatness = 0f;
        yield return Textbox.Say("LEVIATHAN_INTRO00_A");
        yield return 0.2f;
        yield return Textbox.Say("LEVIATHAN_INTRO00_B");
        yield return Textbox.Say("LEVIATHAN_INTRO00_C");
        yield return 0.2f;
        // First() throws if the ambience has no parameters; otherwise the first one is set to
        // zero.
        level.Session.Audio.Ambience.Parameters.First().Value = 0f;
        yield return Textbox.Say("LEVIATHAN_INTRO00_D");
        level.Session.SetFlag("cut");
        yield return 1f;
        yield return null;
        EndCutscene(level);
        yield break;
    }
}
