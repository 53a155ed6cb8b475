/*
 * Scripts a collapse for the player, who is held in the dummy state. The player walks to four
 * nodes, collapseA through collapseD, each leg slower than the last, and rests in the tired pose
 * between legs before fainting. Two dialogues come around the fadeout flag, then the cut flag is
 * set and the cutscene ends. OnEnd gives control back and moves the player to SHIP-d00.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;

[CustomEvent("LEVIATHAN/CS12_DEND")]
public class CS12_DEND : LEVICutsceneEntity {
    Player Player;
    BadelineDummy dummy;

    public CS12_DEND(EventTrigger trigger, Player player, string eventID)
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

        // The teleport is deferred to the end of the frame, so it runs after the current update
        // has finished.
        level.OnEndOfFrame += () => level.TeleportTo(Player, "SHIP-d00");
    }

    IEnumerator BeginCoroutine(Level level)
    {
        // In the dummy state input is ignored while the walk is scripted.
        Player.StateMachine.State = Player.StDummy;
        // With auto-animation off, DummyWalkTo does not replace the walk clips played by hand
        // before each leg.
        Player.DummyAutoAnimate = false;
        Player.Sprite.Play("walkSlow");
        // The third argument is a speed multiplier. It falls leg by leg from 0.75 to 0.5, 0.33 and
        // 0.15.
        yield return Player.DummyWalkTo((int)CutsceneNode.Find("collapseA").Center.X, false, 0.75f);

        Player.Sprite.Play("tired");

        yield return 3f;

        Player.Sprite.Play("walkSlower");

        // SwapImmediately starts the nested walk in this frame instead of the next one.
        yield return new SwapImmediately(Player.DummyWalkTo((int)CutsceneNode.Find("collapseB").Center.X, false, 0.5f));

        Player.Sprite.Play("tired");
        yield return 4f;

        Player.Sprite.Play("walkSlowest");

        yield return new SwapImmediately(Player.DummyWalkTo((int)CutsceneNode.Find("collapseC").Center.X, false, 0.33f));

        Player.Sprite.Play("tired");
        yield return 5f;

        Player.Sprite.Play("walkSlowester");

        yield return new SwapImmediately(Player.DummyWalkTo((int)CutsceneNode.Find("collapseD").Center.X, false, 0.15f));

        Player.Sprite.Play("tired");
        yield return 4f;

        Player.Sprite.Play("faint");
        yield return Textbox.Say("LEVIATHAN_DEND_CAM");

        yield return 3f;
        level.Session.SetFlag("fadeout");
        yield return 10f;

        yield return Textbox.Say("LEVIATHAN_DEND");
        yield return 3f;

        // The one-second wait after setting cut lets listeners react before the cutscene ends.
        level.Session.SetFlag("cut");
        yield return 1;
        EndCutscene(level);
    }
}
