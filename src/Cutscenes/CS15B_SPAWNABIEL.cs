/*
 * Places a white-haired, non-floating dummy at the spawnAbielB node and ends the cutscene at once.
 * OnBegin does all the work, so OnEnd has nothing to undo.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes.Cutscenes;

[CustomEvent("LEVIATHAN/CS15B_SPAWNABIEL")]
public class CS15B_SPAWNABIEL : CutsceneEntity {
    BadelineDummy dummy;

    public CS15B_SPAWNABIEL() : base(true, false)
    {

    }

    public override void OnBegin(Level level)
    {
        dummy = new(CutsceneNode.Find("spawnAbielB").Center);
        level.Add(dummy);
        dummy.Sprite.Play("idle");
        dummy.Hair.Color = Color.White;
        dummy.Floatness = 0f;
        dummy.Sprite.FlipX = true;
        EndCutscene(level);
    }

    public override void OnEnd(Level level)
    {

    }
}
