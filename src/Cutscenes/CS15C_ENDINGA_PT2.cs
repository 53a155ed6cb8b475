/*
 * Shows the fainted player for an ending. After one second cut is cleared, ten seconds later
 * fadeout is set, and six seconds after that the cutscene ends. OnEnd then completes the area.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;

[CustomEvent("LEVIATHAN/CS15C_ENDINGA_PT2")]
public class CS15C_ENDINGA_PT2 : LEVICutsceneEntity {
    Player Player;
    BadelineDummy dummy;

    public CS15C_ENDINGA_PT2(EventTrigger trigger, Player player, string eventID)
    {
        Player = player;
    }

    public override void OnBegin(Level level)
    {
        base.OnBegin(level);

        Add(new Coroutine(BeginCoroutine(level)));
        // This marks the cutscene as closing the chapter, to match the CompleteArea call in OnEnd.
        EndingChapterAfter = true;
    }

    public override void OnEnd(Level level)
    {
        base.OnEnd(level);
        
        level.CompleteArea(false, true);
    }

    IEnumerator BeginCoroutine(Level level)
    {
        Player.StateMachine.State = Player.StDummy;
        Player.DummyAutoAnimate = false;
        Player.Sprite.Play("faint");

        yield return 1f;

        level.Session.SetFlag("cut", false);

        yield return 10f;

        level.Session.SetFlag("fadeout");

        yield return 6f;

        EndCutscene(level);
    }
}
