/*
 * Transition scene that freezes the player, sets the fadeout flag, waits six seconds, sets the cut
 * flag and waits one more second before ending. OnEnd then restores control and teleports the
 * player to room SHIP-b at the end of the frame.
 */
using Celeste.Mod.Entities;
using System.Collections;
using Monocle;


namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes; 

[CustomEvent("LEVIATHAN/CS06_BEND")]
public class CS03_BEND : LEVICutsceneEntity
{
    private Player Player;
    private BadelineDummy dummy;

    public CS03_BEND(EventTrigger trigger, Player player, string eventID) {
        Player = player;
    }

    public override void OnBegin(Level level) {
        base.OnBegin(level);
        Add(new Coroutine(BeginCoroutine(level)));
    }
    public override void OnEnd(Level level) {
        base.OnEnd(level);
        Player.StateMachine.State = Player.StNormal;
        Scene.OnEndOfFrame += () => level.TeleportTo(Player, "SHIP-b");
    }



    private IEnumerator BeginCoroutine(Level level) {
        Player.StateMachine.State = Player.StDummy;
        level.Session.SetFlag("fadeout");
        yield return 6;
        level.Session.SetFlag("cut");
        yield return 1f;
        
        EndCutscene(level);
        yield break;
    }
}
