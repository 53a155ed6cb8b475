/*
 * Plays a scene with a white-haired, non-floating BadelineDummy. It appears at spawnAbiel and
 * walks at speed 48 between the AbielWalkTo nodes, ducking for two seconds at B, C and D. It then
 * returns and sets firestarter, and walks back to its spawn point. The fadeout flag closes the
 * scene six seconds before it ends, and OnEnd restores control and teleports to SHIP-d01.
 */
using System.Linq;
using System.Collections;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;

[CustomEvent("LEVIATHAN/CS13_SHIP04")]
public class CS13_SHIP04 : LEVICutsceneEntity {
    Player Player;
    BadelineDummy dummy;

    public CS13_SHIP04(EventTrigger trigger, Player player, string eventID)
    {
        Player = player;
    }

    public override void OnBegin(Level level)
    {
        base.OnBegin(level);

        foreach (Bonfire bonfire in level.Entities.OfType<Celeste.Bonfire>())
        {
            // Each bonfire starts on a random frame from 0 up to, but not including, its last
            // frame, so the fires do not animate in step.
            bonfire.sprite.CurrentAnimationFrame = Calc.Random.Next(0, bonfire.sprite.CurrentAnimationTotalFrames - 1);
        }

        Add(new Coroutine(BeginCoroutine(level)));
    }

    public override void OnEnd(Level level)
    {
        base.OnEnd(level);
        Player.StateMachine.State = Player.StNormal;

        level.OnEndOfFrame += () => level.TeleportTo(Player, "SHIP-d01");
    }

    IEnumerator BeginCoroutine(Level level)
    {
        Player.StateMachine.State = Player.StDummy;
        Player.ForceCameraUpdate = true;

        dummy = new(CutsceneNode.Find("spawnAbiel").Center);
        level.Add(dummy);
        dummy.Sprite.Play("idle");
        dummy.Hair.Color = Color.White;
        dummy.Floatness = 0f;
        // This clears cut and fadeout, both of which CS12_DEND sets, so the scene starts with them
        // false.
        level.Session.SetFlag("cut", false);
        level.Session.SetFlag("fadeout", false);

        yield return 2f;

        yield return dummy.WalkTo(CutsceneNode.Find("AbielWalkTo").X, 48f);

        yield return 2f;
        yield return dummy.WalkTo(CutsceneNode.Find("AbielWalkToB").X, 48f);

        dummy.Sprite.Play("duck");

        yield return 2f;

        yield return dummy.WalkTo(CutsceneNode.Find("AbielWalkToC").X, 48f);

        dummy.Sprite.Play("duck");

        yield return 2f;

        yield return dummy.WalkTo(CutsceneNode.Find("AbielWalkToD").X, 48f);

        dummy.Sprite.Play("duck");

        yield return 2f;

        yield return dummy.WalkTo(CutsceneNode.Find("AbielWalkTo").X, 48f);

        yield return 2f;

        level.Session.SetFlag("firestarter");

        yield return dummy.WalkTo(CutsceneNode.Find("spawnAbiel").X, 48f);

        level.Session.SetFlag("fadeout");

        yield return 6f;

        EndCutscene(level);
    }
}
