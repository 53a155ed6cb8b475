/*
 * Closes a scene with the player facing left beside a white-haired dummy. The player rests in the
 * tired pose while fadeout is cleared, then walks to walkTo. After fadeout is set, the player, the
 * dummy and one decal drift left together for ten seconds. Then cut is set and the scene moves to
 * INTERLUDE-e. FloatCoroutine runs beside the main coroutine the whole time, pinning the dummy's
 * height to the decal.
 */
using System.Linq;
using System.Collections;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;

[CustomEvent("LEVIATHAN/CS13_SHIP04E")]
public class CS13_SHIP04E : LEVICutsceneEntity {
    Player Player;
    BadelineDummy dummy;

    public CS13_SHIP04E(EventTrigger trigger, Player player, string eventID)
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

        level.OnEndOfFrame += () => level.TeleportTo(Player, "INTERLUDE-e");
    }

    IEnumerator BeginCoroutine(Level level)
    {
        Player.StateMachine.State = Player.StDummy;
        Player.ForceCameraUpdate = true;
        Player.Facing = Facings.Left;

        dummy = new(CutsceneNode.Find("spawnAbiel").Center);
        level.Add(dummy);
        dummy.Sprite.Play("idle");
        dummy.Hair.Color = Color.White;
        dummy.Floatness = 0f;
        dummy.Sprite.FlipX = true;
        level.Session.SetFlag("cut", false);

        // First takes the earliest decal in entity order whose X is at or left of the player, and
        // throws if there is none.
        Decal decal = level.Entities.OfType<Decal>().First(d => AtOrLeftOfPlayer(d));
        Add(new Coroutine(FloatCoroutine(level, decal)));

        yield return 1f;

        Player.DummyAutoAnimate = false;
        Player.Sprite.Play("tired");

        level.Session.SetFlag("fadeout", false);
        yield return 6f;

        // Auto-animation is switched back on so DummyWalkTo plays the walk animation itself.
        Player.DummyAutoAnimate = true;
        yield return Player.DummyWalkTo(CutsceneNode.Find("walkTo").Center.X);

        level.Session.SetFlag("fadeout", true);
        yield return 1.5f;

        float timer = 0f;
        
        while (timer < 10f)
        {
            // At 8 pixels per second for ten seconds, each of the three moves about 80 pixels
            // left.
            Player.Position.X -= 8f * Engine.DeltaTime;
            dummy.Position.X -= 8f * Engine.DeltaTime;
            decal.Position.X -= 8f * Engine.DeltaTime;

            yield return null;
            timer += Engine.DeltaTime;
        }

        level.Session.SetFlag("cut", true);

        yield return 1;

        EndCutscene(level);
    }

    IEnumerator FloatCoroutine(Level level, Decal decal)
    {
        while (true)
        {
            // Y is rewritten every frame as 24 pixels below the decal, while the drift loop moves
            // the dummy's X.
            dummy.Position.Y = decal.Position.Y + 24f;
            yield return null;
        }
    }

    bool AtOrLeftOfPlayer(Decal d) => d.Position.X <= Player.Position.X;
}
