/*
 * Same timed fade as the other ship interludes. The player is frozen with the camera tracking
 * them, and fadeout is cleared at one second and set again at seven. The cutscene ends at thirteen
 * seconds, and OnEnd hands control back and teleports to SHIP-d03.
 */
using System.Linq;
using System.Collections;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;

[CustomEvent("LEVIATHAN/CS13_SHIP04C")]
public class CS13_SHIP04C : LEVICutsceneEntity {
    Player Player;
    BadelineDummy dummy;

    public CS13_SHIP04C(EventTrigger trigger, Player player, string eventID)
    {
        Player = player;
    }

    public override void OnBegin(Level level)
    {
        base.OnBegin(level);

        foreach (Bonfire bonfire in level.Entities.OfType<Celeste.Bonfire>())
        {
            bonfire.sprite.CurrentAnimationFrame = Calc.Random.Next(0, bonfire.sprite.CurrentAnimationTotalFrames - 1);
        }

        Add(new Coroutine(BeginCoroutine(level)));
    }

    public override void OnEnd(Level level)
    {
        base.OnEnd(level);
        Player.StateMachine.State = Player.StNormal;

        level.OnEndOfFrame += () => level.TeleportTo(Player, "SHIP-d03");
    }

    IEnumerator BeginCoroutine(Level level)
    {
        Player.StateMachine.State = Player.StDummy;
        // Without this, the dummy state would stop the player updating the camera during the fade.
        Player.ForceCameraUpdate = true;

        yield return 1f;
        
        level.Session.SetFlag("fadeout", false);
        yield return 6f;
        level.Session.SetFlag("fadeout", true);
        yield return 6f;

        EndCutscene(level);
    }
}
