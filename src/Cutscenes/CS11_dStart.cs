/*
 * Start of the last section: the frozen player stumbles to the walkTo node and rests, then looks
 * up. A breakdown flag and sound run for the length of the second dialogue line. Then normal
 * walking animation resumes, the player steps 16 pixels right, a third line plays, and control
 * returns without a teleport.
 */
using System.Collections;
using Celeste.Mod.Entities;
using FMOD.Studio;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;

[CustomEvent("LEVIATHAN/CS11_DSTART")]
public class CS11_DSTART : LEVICutsceneEntity
{

    private Player Player;
    private BadelineDummy dummy;
    private EventInstance stress;

    public CS11_DSTART(EventTrigger trigger, Player player, string eventID) {
        Player = player;
    }

    public override void OnBegin(Level level) {
        base.OnBegin(level);
        Add(new Coroutine(BeginCoroutine(level)));
    }
    public override void OnEnd(Level level) {
        base.OnEnd(level);
        Player.StateMachine.State = Player.StNormal;
        // A skip during DSTART_B ends the scene before the coroutine turns the breakdown off.
        if (level.Session.GetFlag("breakdown")) {
            level.Session.SetFlag("breakdown", false);
            Audio.Stop(stress);
        }
    }


    private IEnumerator BeginCoroutine(Level level) {
        Player.StateMachine.State = Player.StDummy;
        // Auto-animation off lets runStumble, tired and lookUp show instead of the dummy state's
        // own animations. It is switched back on before the walk so the walk animation plays.
        Player.DummyAutoAnimate = false;
        Player.Sprite.Play("runStumble");
        yield return Player.DummyRunTo((int)CutsceneNode.Find("walkTo").Center.X,false);
        Player.Sprite.Play("tired");
        yield return 1.5f;
        yield return Textbox.Say("LEVIATHAN_DSTART_A");
        yield return 1f;
        Player.Sprite.Play("lookUp");
        yield return 1.5f;
        level.Session.SetFlag("breakdown");
        // The breakdown sound is kept so it can be stopped when the line ends, or in OnEnd on a skip.
        stress = Audio.Play("event:/grog_LEVIATHAN/breakdown");
        yield return Textbox.Say("LEVIATHAN_DSTART_B");
        level.Session.SetFlag("breakdown", false);
        Audio.Stop(stress);
        Player.DummyAutoAnimate = true;
        yield return Player.DummyWalkTo(Player.Position.X + 16);
        yield return 1.5f;
        yield return Textbox.Say("LEVIATHAN_DSTART_C");
        yield return null;
        EndCutscene(level);
        yield break;
    }
}
