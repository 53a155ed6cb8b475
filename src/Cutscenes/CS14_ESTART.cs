/*
 * Runs a meeting with a white-haired dummy. While the MoveEnd flag is unset, the dummy is kept 40
 * pixels right of the player. It then steps away, speaks, walks off and is removed, after which
 * the player walks 96 pixels right and the cutscene ends. On a skip, OnEnd puts the player at
 * skipPosition, clears the move flag and removes the dummy.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;

[CustomEvent("LEVIATHAN/CS14_ESTART")]
public class CS14_ESTART : LEVICutsceneEntity {
    Player Player;
    BadelineDummy dummy;

    public CS14_ESTART(EventTrigger trigger, Player player, string eventID)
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

        if (WasSkipped) {
            Player.Position = CutsceneNode.Find("skipPosition").Position;
            level.Session.SetFlag("move", false);

            if (dummy != null)
                dummy.Visible = false;
            level.Remove(dummy);
        }
    }

    IEnumerator BeginCoroutine(Level level)
    {
        Player.StateMachine.State = Player.StDummy;

        dummy = new(CutsceneNode.Find("spawnAbiel").Center);
        level.Add(dummy);
        dummy.Sprite.Play("idle");
        dummy.Hair.Color = Color.White;
        dummy.Floatness = 0f;
        dummy.Sprite.FlipX = true;
        Player.ForceCameraUpdate = true;

        while (!level.Session.GetFlag("MoveEnd"))
        {
            // A callback is registered each frame, so the dummy is placed after the player has
            // moved in that frame.
            level.OnEndOfFrame += () => {
                dummy.Position = Player.Position + Vector2.UnitX * 40f;
            };
            
            yield return null;
        }

        // FlipX is toggled so the dummy faces the way it walks, and turns back toward the player
        // on its left while talking.
        dummy.Sprite.FlipX = false;
        yield return dummy.WalkTo(dummy.Position.X + 64f);
        yield return 1f;
        dummy.Sprite.FlipX = true;

        yield return Textbox.Say("LEVIATHAN_ESTART");

        yield return 1f;
        dummy.Sprite.FlipX = false;
        yield return dummy.WalkTo(dummy.Position.X + 96f);
        dummy.Visible = false;
        level.Remove(dummy);
        yield return 3f;
        yield return Player.DummyWalkTo(Player.Position.X + 96f);
        yield return 2f;

        EndCutscene(level);
    }
}
