// A plain stand-in for the host game: only what the mod and its example call. What a person would
// see or hear is printed, one line each, after the level's time in seconds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Celeste.Mod.Entities;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

internal static class Transcript {
    public static void Print(string what) => Console.WriteLine($"{Engine.Scene?.TimeActive ?? 0f,7:0.00} {what}");
}

public class Level : Scene {
    public readonly Session Session = new();
    public bool Completed;

    public void TeleportTo(Player player, string nextLevel) {
        // Only the session's room name changes here, unlike Celeste, which loads the next room and
        // moves the player into it.
        Session.Level = nextLevel;
        Transcript.Print($"teleport to {nextLevel}");
    }

    public void CompleteArea(bool spotlightWipe = true, bool skipScreenWipe = false) {
        // The chapter does not end in this stub: only Completed is set, unlike Celeste, which
        // leaves the level for the completion screen.
        Completed = true;
        Transcript.Print("area completed");
    }

    /// <summary>What the pause menu's skip does: the running cutscene ends, skipped.</summary>
    public void SkipCutscene() {
        CutsceneEntity cutscene = Entities.OfType<CutsceneEntity>().FirstOrDefault(c => c.Running);
        if (cutscene == null)
            return;
        // The cutscene ends at once, with no fade, and the constructor's fadeInOnSkip is ignored.
        // Celeste instead fades the screen before the skip callback runs.
        Transcript.Print($"skipped {cutscene.GetType().Name}");
        cutscene.WasSkipped = true;
        cutscene.EndCutscene(this);
    }
}

public class Session {
    public string Level;
    public readonly AudioState Audio = new();
    public readonly HashSet<string> Flags = new();
    public readonly Dictionary<string, int> Counters = new();

    public bool GetFlag(string flag) => Flags.Contains(flag);

    public void SetFlag(string flag, bool setTo = true) {
        if (setTo)
            Flags.Add(flag);
        else
            Flags.Remove(flag);
        Transcript.Print($"flag {flag} {(setTo ? "on" : "off")}");
    }

    public int GetCounter(string counter) => Counters.GetValueOrDefault(counter);

    public void SetCounter(string counter, int value) {
        Counters[counter] = value;
        Transcript.Print($"counter {counter} = {value}");
    }
}

public class AudioState {
    private float ambienceVolume = 1f;
    public readonly AudioTrack Ambience = new();

    public float AmbienceVolume {
        get => ambienceVolume;
        set {
            ambienceVolume = value;
            Transcript.Print($"ambience volume {value}");
        }
    }
}

public class AudioTrack {
    public readonly List<MEP> Parameters = new();
}

public class MEP {
    public string Key;
    public float Value;

    public MEP(string key, float value) {
        Key = key;
        Value = value;
    }
}

public abstract class CutsceneEntity : Entity {
    public bool WasSkipped { get; internal set; }
    public bool EndingChapterAfter { get; set; }
    public bool Running { get; private set; }

    public CutsceneEntity(bool fadeInOnSkip = true, bool endingChapterAfter = false) {
        EndingChapterAfter = endingChapterAfter;
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        Running = true;
        Transcript.Print($"begun {GetType().Name}");
        OnBegin((Level) scene);
    }

    public void EndCutscene(Level level, bool removeSelf = true) {
        if (!Running)
            return;
        Running = false;
        Transcript.Print($"ended {GetType().Name}");
        OnEnd(level);
        if (removeSelf)
            RemoveSelf();
    }

    public abstract void OnBegin(Level level);

    public abstract void OnEnd(Level level);
}

/// <summary>Starts the custom event it names, as the mod loader does, when the player enters it.</summary>
public class EventTrigger : Entity {
    public readonly string Event;
    public bool triggered;

    public EventTrigger(string eventId) {
        Event = eventId;
    }

    public void OnEnter(Player player) {
        if (triggered)
            return;
        triggered = true;
        Type type = AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => assembly.GetReferencedAssemblies().Any(name => name.Name == "Celeste"))
            .SelectMany(assembly => assembly.GetTypes())
            .FirstOrDefault(t => t.GetCustomAttribute<CustomEventAttribute>()?.IDs.Contains(Event) == true);
        if (type == null)
            return;
        ConstructorInfo constructor = type.GetConstructor(new[] { typeof(EventTrigger), typeof(Player), typeof(string) });
        Entity cutscene = (Entity) (constructor != null ? constructor.Invoke(new object[] { this, player, Event }) : Activator.CreateInstance(type));
        Scene.Add(cutscene);
    }
}

public class CutsceneNode : Entity {
    public readonly string Name;

    public CutsceneNode(string name, Vector2 position) : base(position) {
        Name = name;
    }

    public static CutsceneNode Find(string name) => Engine.Scene.Entities.OfType<CutsceneNode>().FirstOrDefault(n => n.Name == name);
}

public enum Facings {
    Right = 1,
    Left = -1
}

public class Player : Entity {
    public const int StNormal = 0;
    public const int StDummy = 11;
    private const float WalkSpeed = 64f;
    private const float RunSpeed = 90f;

    public readonly StateMachine StateMachine = new();
    public Facings Facing = Facings.Right;
    public PlayerSprite Sprite;
    public bool DummyAutoAnimate = true;
    public bool ForceCameraUpdate;
    public bool AutoJump;
    public float AutoJumpTimer;

    public Player(Vector2 position) : base(position) {
        Add(Sprite = new PlayerSprite(PlayerSpriteMode.Playback));
    }

    /// <summary>
    /// The player stays where it is in this stub, unlike Celeste's Jump, which gives the player an
    /// upward speed.
    /// </summary>
    public void Jump(bool particles = true, bool playSfx = true) => Transcript.Print("Player jumps");

    public IEnumerator DummyWalkTo(float x, bool walkBackwards = false, float speedMultiplier = 1f) =>
        MoveTo(x, WalkSpeed * speedMultiplier, walkBackwards);

    public IEnumerator DummyWalkToExact(int x) => MoveTo(x, WalkSpeed, false);

    public IEnumerator DummyRunTo(float x, bool fastAnimation = false) => MoveTo(x, RunSpeed, false);

    private IEnumerator MoveTo(float x, float speed, bool backwards) {
        if (!backwards && x != X)
            Facing = x > X ? Facings.Right : Facings.Left;
        while (!Step(this, x, speed))
            yield return null;
    }

    /// <summary>Moves the entity one frame's way toward x; true once it stands there.</summary>
    internal static bool Step(Entity entity, float x, float speed) {
        entity.X += Math.Clamp(x - entity.X, -speed * Engine.DeltaTime, speed * Engine.DeltaTime);
        return entity.X == x;
    }
}

public class BadelineDummy : Entity {
    public PlayerSprite Sprite;
    public PlayerHair Hair;
    public float Floatness;

    public BadelineDummy(Vector2 position) : base(position) {
        Sprite = new PlayerSprite(PlayerSpriteMode.Playback);
        Add(Hair = new PlayerHair(Sprite));
        Add(Sprite);
    }

    public IEnumerator WalkTo(float x, float speed = 64f) {
        Sprite.Play("walk");
        while (!Player.Step(this, x, speed))
            yield return null;
        Sprite.Play("idle");
    }
}

public enum PlayerSpriteMode {
    Playback
}

public class PlayerSprite : Sprite {
    public PlayerSprite(PlayerSpriteMode mode) {
    }
}

public class PlayerHair : Component {
    public Color Color;

    public PlayerHair(PlayerSprite sprite) {
    }
}

public class Bonfire : Entity {
    public readonly Sprite sprite = new();

    public Bonfire(Vector2 position) : base(position) {
        Add(sprite);
    }
}

public class Decal : Entity {
    public Decal(Vector2 position) : base(position) {
    }
}

public class EntityData {
}

public class MiniTextbox : Entity {
    private readonly string dialogId;

    public MiniTextbox(string dialogId) {
        this.dialogId = dialogId;
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        Transcript.Print($"mini textbox {dialogId}");
    }
}

public class SwapImmediately {
    public readonly IEnumerator Inner;

    public SwapImmediately(IEnumerator inner) {
        Inner = inner;
    }
}

public static class Textbox {
    /// <summary>Shows the line (its key: there is no dialogue file) and closes it the next frame.</summary>
    public static IEnumerator Say(string dialogId) {
        Transcript.Print($"says {dialogId}");
        yield return null;
    }
}

public static class Audio {
    public static EventInstance Play(string path) {
        Transcript.Print($"sound {path}");
        return new EventInstance(path);
    }

    public static EventInstance Play(string path, Vector2 position) => Play(path);

    public static void Stop(EventInstance instance) => Transcript.Print($"sound {instance.Path} stopped");
}
