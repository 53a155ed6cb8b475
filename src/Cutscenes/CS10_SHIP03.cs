/*
 * Third ship scene with two figures: a white-haired Badeline figure and a grey figure built from a
 * player sprite. After four chatter boxes, the player and the grey figure walk to their nodes
 * between dialogue lines. Under the cut flag, three pistol shots sound with red flashes, the grey
 * figure falls dead and the player slumps. After a last line, OnEnd clears cut and teleports the
 * player to INTERLUDE-d.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;

[CustomEvent("LEVIATHAN/CS10_SHIP03")]
public class CS10_SHIP03 : LEVICutsceneEntity
{
    private Player Player;
    private BadelineDummy dummy;
    private BadelineDummy sacrifice;

    public CS10_SHIP03(EventTrigger trigger, Player player, string eventID) {
        Player = player;
    }

    public override void OnBegin(Level level) {
        base.OnBegin(level);
        Add(new Coroutine(BeginCoroutine(level)));
    }
    public override void OnEnd(Level level) {
        base.OnEnd(level);
        level.Session.SetFlag("cut", false);
        Player.StateMachine.State = Player.StNormal;
        Scene.OnEndOfFrame += () => level.TeleportTo(Player, "INTERLUDE-d");
    }

    private IEnumerator BeginCoroutine(Level level) {
        Player.StateMachine.State = Player.StDummy;
        Player.ForceCameraUpdate = true;
        level.Session.SetFlag("fadeout", false);
        level.Session.SetFlag("cut", false);

        //dummies
        dummy = new BadelineDummy(CutsceneNode.Find("spawnAbiel").Center);
        Scene.Add(dummy);
        dummy.Sprite.Play("idle");
        dummy.Sprite.FlipX = true;
        dummy.Hair.Color = Color.White;
        dummy.Floatness = 0f;
        sacrifice = new BadelineDummy(CutsceneNode.Find("spawnSacrifice").Center);
        Scene.Add(sacrifice);
        // The Badeline sprite and hair are removed so the figure can use a player sprite instead.
        // The hair is rebuilt because a PlayerHair is built around the sprite passed to it, and it
        // is added before the sprite so it draws behind it.
        sacrifice.Remove(sacrifice.Sprite);
        sacrifice.Remove(sacrifice.Hair);
        sacrifice.Sprite = new PlayerSprite(PlayerSpriteMode.Playback);
        sacrifice.Add(sacrifice.Hair = new PlayerHair(sacrifice.Sprite));
        sacrifice.Add(sacrifice.Sprite);
        // Plays a footstep sound at the figure's position on frames 0 and 6 of walk, runSlow and
        // runFast, so the grey figure's walking makes sound.
        sacrifice.Sprite.OnFrameChange = delegate (string anim)
        {
            int currentAnimationFrame = sacrifice.Sprite.CurrentAnimationFrame;
            if ((anim == "walk" && (currentAnimationFrame == 0 || currentAnimationFrame == 6))
                || (anim == "runSlow" && (currentAnimationFrame == 0 || currentAnimationFrame == 6))
                || (anim == "runFast" && (currentAnimationFrame == 0 || currentAnimationFrame == 6)))
            {
                Audio.Play("event:/char/badeline/footstep", sacrifice.Position);
            }
        };
        sacrifice.Sprite.Play("idle");
        sacrifice.Sprite.Color = Color.DarkGray;
        sacrifice.Hair.Color = Color.DarkGray;
        sacrifice.Sprite.FlipX = false;
        sacrifice.Sprite.Scale.X = -1;
        sacrifice.Hair.Color = Color.White;
        sacrifice.Floatness = 0f;

        //chatter
        Scene.Add(new MiniTextbox("LEVIATHAN_SHIP03_CHATTER_A"));
        yield return 2f;
        Scene.Add(new MiniTextbox("LEVIATHAN_SHIP03_CHATTER_B"));
        yield return 2f;
        Scene.Add(new MiniTextbox("LEVIATHAN_SHIP03_CHATTER_C"));
        yield return 2f;
        Scene.Add(new MiniTextbox("LEVIATHAN_SHIP03_CHATTER_D"));
        yield return 2f;


        yield return Player.DummyWalkToExact((int)CutsceneNode.Find("walkTo").Center.X);
        yield return Textbox.Say("LEVIATHAN_SHIP03_A");
        // The grey figure walks at speed 90 to the walkToB node while the script waits.
        yield return sacrifice.WalkTo((int)CutsceneNode.Find("walkToB").Center.X, 90f);
        yield return Textbox.Say("LEVIATHAN_SHIP03_B");
        dummy.Sprite.FlipX = false;
        yield return dummy.WalkTo(dummy.Position.X - 8);
        yield return 2;
        level.Session.SetFlag("cut");
        yield return 1.5f;
        // Each shot sets redFlash and plays the pistol sound at the white figure. The gaps between
        // shots are 0.5 and 1 second, then 1.5 seconds pass before the grey figure plays its dead
        // animation.
        level.Session.SetFlag("redFlash");
        Audio.Play("event:/grog_LEVIATHAN/pistol", dummy.Center);
        yield return 0.5f;
        level.Session.SetFlag("redFlash");
        Audio.Play("event:/grog_LEVIATHAN/pistol", dummy.Center);
        yield return 1f;
        level.Session.SetFlag("redFlash");
        Audio.Play("event:/grog_LEVIATHAN/pistol", dummy.Center);
        yield return 1.5f;
        sacrifice.Sprite.Play("dead");
        level.Session.SetFlag("cut", false);
        // Auto-animation is switched off so the tired pose is not replaced by the dummy state's
        // own animation.
        Player.DummyAutoAnimate = false;
        Player.Sprite.Play("tired");
        yield return 5;

        yield return Textbox.Say("LEVIATHAN_SHIP03_C");
        level.Session.SetFlag("cut");
        yield return 2;
        EndCutscene(level);
        yield break;
    }
}
