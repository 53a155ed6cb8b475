/*
 * Ending transition like the other fade scenes: the player is frozen, fadeout is set, and cut
 * follows after six seconds. A second later the scene ends, so OnEnd can restore control and
 * teleport the player to room SHIP-c00 once the frame finishes.
 */
using Celeste.Mod.Entities;
using System.Collections;
using Monocle;


namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes; 

[CustomEvent("LEVIATHAN/CS09_CEND")]
public class CS09_CEND : LEVICutsceneEntity
{
    private Player Player;
    private BadelineDummy dummy;

    public CS09_CEND(EventTrigger trigger, Player player, string eventID)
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
        Scene.OnEndOfFrame += () => level.TeleportTo(Player, "SHIP-c00");
    }



    private IEnumerator BeginCoroutine(Level level)
    {
        Player.StateMachine.State = Player.StDummy;
        level.Session.SetFlag("fadeout");
        yield return 6;
        level.Session.SetFlag("cut");
        yield return 1f;

        EndCutscene(level);
        yield break;
    }
}
