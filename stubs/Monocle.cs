// A plain stand-in for the host's engine (Monocle): only what the mod and its example call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public static class Engine {
    /// <summary>
    /// A fixed 1/60 s per frame, unlike Monocle, where DeltaTime follows the real frame time and
    /// the time rate.
    /// </summary>
    public const float DeltaTime = 1f / 60f;
    public static Scene Scene { get; set; }
}

public static class Calc {
    public static readonly Random Random = new();

    public static Vector2 Approach(Vector2 value, Vector2 target, float maxMove) {
        if (maxMove <= 0f)
            return value;
        Vector2 toTarget = target - value;
        return toTarget.Length() <= maxMove ? target : value + Vector2.Normalize(toTarget) * maxMove;
    }
}

public class Scene {
    private readonly List<Entity> entities = new();
    public IEnumerable<Entity> Entities => entities;
    public Tracker Tracker { get; }
    public Action OnEndOfFrame;
    public float TimeActive { get; private set; }

    public Scene() {
        Tracker = new Tracker(this);
    }

    public void Add(Entity entity) {
        // The entity joins the list and gets Added at once, unlike Monocle, which queues it until
        // the scene next updates its lists.
        entities.Add(entity);
        entity.Added(this);
    }

    public void Remove(Entity entity) {
        if (entities.Remove(entity))
            entity.Scene = null;
    }

    /// <summary>One frame: every entity still in the scene is updated, then the end of frame runs.</summary>
    public void Update() {
        foreach (Entity entity in entities.ToArray())
            if (entity.Scene == this)
                entity.Update();
        TimeActive += Engine.DeltaTime;
        Action endOfFrame = OnEndOfFrame;
        OnEndOfFrame = null;
        endOfFrame?.Invoke();
    }
}

public class Tracker {
    private readonly Scene scene;

    public Tracker(Scene scene) {
        this.scene = scene;
    }

    public T GetEntity<T>() where T : Entity => scene.Entities.OfType<T>().FirstOrDefault();
}

public class Entity {
    public Vector2 Position;
    public bool Visible = true;
    public Scene Scene { get; internal set; }
    public readonly List<Component> Components = new();

    public Entity() {
    }

    public Entity(Vector2 position) {
        Position = position;
    }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }
    public Vector2 Center => Position;

    public void Add(Component component) {
        Components.Add(component);
        component.Entity = this;
    }

    public void Remove(Component component) {
        if (Components.Remove(component))
            component.Entity = null;
    }

    public void RemoveSelf() => Scene?.Remove(this);

    public virtual void Added(Scene scene) {
        Scene = scene;
    }

    public virtual void Update() {
        foreach (Component component in Components.ToArray())
            if (component.Entity == this)
                component.Update();
    }
}

public class Component {
    public Entity Entity { get; internal set; }

    public virtual void Update() {
    }
}

/// <summary>
/// Runs a routine a frame at a time: null or any other value waits a frame, an int or float waits
/// that many seconds, an IEnumerator runs nested until done (from the next frame, or at once inside
/// SwapImmediately).
/// </summary>
public class Coroutine : Component {
    private readonly Stack<IEnumerator> routines = new();
    private float waitTimer;
    public bool Finished { get; private set; }

    public Coroutine(IEnumerator routine) {
        routines.Push(routine);
    }

    public override void Update() {
        if (waitTimer > 0f) {
            waitTimer -= Engine.DeltaTime;
            return;
        }
        while (routines.Count > 0) {
            IEnumerator routine = routines.Peek();
            if (!routine.MoveNext()) {
                routines.Pop();
                break;
            }
            switch (routine.Current) {
                case int seconds: waitTimer = seconds; return;
                case float seconds: waitTimer = seconds; return;
                case Celeste.SwapImmediately swap: routines.Push(swap.Inner); continue;
                case IEnumerator inner: routines.Push(inner); return;
                default: return;
            }
        }
        // Once the stack is empty, Finished stays true and the coroutine stays on its entity,
        // unlike Monocle, whose coroutines remove themselves when done by default.
        Finished = routines.Count == 0;
    }
}

/// <summary>Steps every animation at a fixed rate over a fixed number of frames.</summary>
public class Sprite : Component {
    private const float FrameTime = 0.1f;
    private float frameTimer;
    public string CurrentAnimationID { get; private set; } = "";
    public int CurrentAnimationFrame { get; set; }
    /// <summary>
    /// Every animation has 12 frames in this stub, unlike Monocle, which counts the frames of the
    /// animation that is playing.
    /// </summary>
    public int CurrentAnimationTotalFrames => 12;
    public bool FlipX;
    public Color Color = Color.White;
    public Vector2 Scale = Vector2.One;
    public Action<string> OnFrameChange;

    public void Play(string id) {
        CurrentAnimationID = id;
        CurrentAnimationFrame = 0;
        frameTimer = 0f;
        Celeste.Transcript.Print($"{Entity?.GetType().Name} plays {id}");
        OnFrameChange?.Invoke(id);
    }

    public override void Update() {
        frameTimer += Engine.DeltaTime;
        if (frameTimer < FrameTime)
            return;
        frameTimer -= FrameTime;
        CurrentAnimationFrame = (CurrentAnimationFrame + 1) % CurrentAnimationTotalFrames;
        OnFrameChange?.Invoke(CurrentAnimationID);
    }
}

public class StateMachine {
    public int State;
}
