/*
 * Ship scene: the player lies asleep, and one dialogue line plays after six seconds. Then fadeout
 * is set, and seven seconds later cut, before the scene ends and OnEnd teleports the player to
 * INTERLUDE-b.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes; 

[CustomEvent("LEVIATHAN/CS04_SHIP01")]
public class CS04_SHIP01 : LEVICutsceneEntity
{
    private Player Player;
    private BadelineDummy dummy;

    public CS04_SHIP01(EventTrigger trigger, Player player, string eventID) {
        Player = player;
    }

    public override void OnBegin(Level level) {
        base.OnBegin(level);
        Add(new Coroutine(BeginCoroutine(level)));
    }
    public override void OnEnd(Level level) {
        base.OnEnd(level);
        Player.StateMachine.State = Player.StNormal;
        Scene.OnEndOfFrame += () => level.TeleportTo(Player, "INTERLUDE-b");
    }

    private IEnumerator BeginCoroutine(Level level) {
        Player.StateMachine.State = Player.StDummy;
        // Auto-animation is turned off so the dummy state does not replace the asleep animation.
        Player.DummyAutoAnimate = false;
        Player.ForceCameraUpdate = true;
        Player.Sprite.Play("asleep");
        // Session flags persist, and the transition scenes leave fadeout and cut set before
        // teleporting, so both are cleared first.
        level.Session.SetFlag("fadeout",false);
        level.Session.SetFlag("cut", false);
        yield return 6f;
        yield return Textbox.Say("LEVIATHAN_SHIP_01");
        level.Session.SetFlag("fadeout");
        yield return 7f;
        level.Session.SetFlag("cut");
        yield return 1f;
        
        EndCutscene(level);
        yield break;
    }
}
