/*
 * Closes the section by freezing the player and setting the fadeout flag, then setting the cut
 * flag six seconds later. One second after that the scene ends, and OnEnd gives control back and
 * queues a teleport to room SHIP-a for the end of the frame.
 */
using Celeste.Mod.Entities;
using System.Collections;
using Monocle;


namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes; 

[CustomEvent("LEVIATHAN/CS03_AEND")]
public class CS03_AEND : LEVICutsceneEntity
{
    private Player Player;
    private BadelineDummy dummy;

    public CS03_AEND(EventTrigger trigger, Player player, string eventID) {
        Player = player;
    }

    public override void OnBegin(Level level) {
        base.OnBegin(level);
        Add(new Coroutine(BeginCoroutine(level)));
    }
    public override void OnEnd(Level level) {
        base.OnEnd(level);
        Player.StateMachine.State = Player.StNormal;
        Scene.OnEndOfFrame += () => level.TeleportTo(Player, "SHIP-a");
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
