/*
 * Base cutscene that plays once per session: OnEnd sets a flag made of the concrete type name plus
 * ':OnlyOnce', and OnBegin ends and removes the entity if that flag is set.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.LEVIATHANcutscenes;

public class LEVICutsceneEntity : CutsceneEntity
{
    public LEVICutsceneEntity(EventTrigger trigger, Player player, string eventID) : base(true,false) {
    }

    public LEVICutsceneEntity() : base(true, false) {
    }

    public override void OnBegin(Level level) {
        if (level.Session.GetFlag(GetType().Name + ":OnlyOnce"))
        {
            EndCutscene(level);
            RemoveSelf();
        }
    }
    public override void OnEnd(Level level) {
        level.Session.SetFlag(GetType().Name + ":OnlyOnce");
    }
}
