using UnityEngine;
using System.Collections;

/// <summary>
/// Attach to a door GameObject (Unity cube). Expose simple public methods to open/close with an animation.
/// - This file compiles with vanilla Unity scripting (no UniRx).
/// </summary>
public class SlidingDoorController : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Das Transform der Tür, das bewegt/gedreht wird. Wenn leer, dieses Objekt.")]
    private Transform door;

    [Header("Side")]
    [Tooltip("Wähle die Seite. Auto erkennt die Seite anhand der lokalen X-Position der Tür (negativ = links).")]
    public SideOption side = SideOption.Auto;

    [Tooltip("Invertiert das Vorzeichen des Rückwärts-Gleitens (falls das Modell 'vorwärts' statt 'rückwärts' bewegt).")]
    private bool invertBack = false;

    [Header("Local Axes (relativ zum Parent)")]
    [Tooltip("Richtung für das anfängliche kurze Ausrasten (seitlich).")]
    private Vector3 localOutward = Vector3.right;

    [Tooltip("Richtung für das eigentliche Zurückgleiten.")]
    private Vector3 localBack = Vector3.back;

    [Tooltip("Optional: kleine Hubbewegung nach oben/unten.")]
    private Vector3 localUp = Vector3.up;

    [Header("Distances / Angles")]
    [Tooltip("Ausrast-Abstand (Meter). Rechts positiv, links negativ (oder Achse invertieren).")]
    private float outwardDistance = 1.0f;

    [Tooltip("Gleitweg nach hinten (Meter).")]
    private float slideDistance = -10.0f;

    [Tooltip("Optionaler Lift (Meter). 0 = aus.")]
    private float liftDistance = 0.0f;

    [Tooltip("Optionale leichte Neigung (Grad). 0 = aus.")]
    private float tiltAngle = 0.0f;

    [Tooltip("Lokale Achse für die Neigung (z. B. Y).")]
    private Vector3 localTiltAxis = Vector3.up;

    [Header("Animation Curves (0=zu … 1=offen)")]
    [Tooltip("Wie schnell die Tür seitlich ausrastet. Default: früh.")]
    private AnimationCurve outwardCurve = new AnimationCurve(
        new Keyframe(0f, 0f, 0f, 8f),
        new Keyframe(0.1f, 0.6f, 0f, 6f),
        new Keyframe(0.25f, 1f, 0f, 0f),
        new Keyframe(1f, 1f, 0f, 0f)
    );

    [Tooltip("Wie die Tür nach hinten gleitet. Jetzt mit leichtem Frühstart für sanfte Überlappung.")]
    private AnimationCurve backCurve = new AnimationCurve(
        new Keyframe(0f, 0f, 0f, 2f),
        new Keyframe(0.08f, 0.15f, 0f, 3f),   // leichter Frühstart beim Öffnen
        new Keyframe(0.3f, 0.7f, 0f, 2f),
        new Keyframe(1f, 1f, 0f, 0f)
    );

    [Tooltip("Lift-Verlauf (0..1).")]
    private AnimationCurve liftCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    [Tooltip("Tilt-Verlauf (0..1).")]
    private AnimationCurve tiltCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    [Header("Timing")]
    [Tooltip("Gesamtdauer (Sekunden) von ganz zu → ganz auf.")]
    private float duration = 0.7f;

    // Separate Startversätze für Rückwärtsgleiten beim Öffnen und Seitwärtsausrasten beim Schließen
    private float outwardPhaseOffsetOpen;
    private float backPhaseOffsetClose;
    private float backPhaseOffsetOpen = 0.06f;
    private float outwardPhaseOffsetClose = 0.18f;

    [Header("State")]
    [Tooltip("Startzustand beim Play.")]
    private bool startOpen = false;

    [Header("Debug")]
    [Tooltip("Schalte Debug-Logs für diese Tür ein.")]
    private bool debug = false;

    // ---- internal state
    private Vector3 _baseLocalPos;
    private Quaternion _baseLocalRot;
    /// <summary>
    /// Stays within 0..1: SnapTo clamps it, and AnimateTo lerps between values in that range with a
    /// clamped factor.
    /// </summary>
    private float _t; // normalized 0..1 where 1 = open
    private Coroutine _routine;

    private bool _isClosing = false;

    public bool IsOpen { get; private set; }

    public enum SideOption { Auto, Left, Right }

    private void Reset()
    {
        // Unity calls Reset when the component is added or reset in the editor.
        door = transform;
    }

    private void Awake()
    {
        if (door == null) door = transform;
        if (debug) Debug.Log($"SlidingDoorController[{name}].Awake: door={(door != null ? door.name : "null")}");
    }

    private void Start()
    {
        // Cache base pose relative to the door's parent (works better if you drag cubes into a rotator rig).
        _baseLocalPos = door.localPosition;
        _baseLocalRot = door.localRotation;

        IsOpen = startOpen;
        // SnapTo builds on the cached base pose, so it must run after the two lines above. The
        // pose held at Start counts as closed even when startOpen snaps the door open.
        SnapTo(IsOpen ? 1f : 0f);

        if (debug) Debug.Log($"SlidingDoorController[{name}].Start: startOpen={startOpen} basePos={_baseLocalPos} baseRot={_baseLocalRot.eulerAngles}");
    }

    // -------- API: drop-in friendly methods (you can keep calling these from your existing scripts)

    public void ToggleOpen()
    {
        if (debug) Debug.Log($"SlidingDoorController[{name}].ToggleOpen called. IsOpen={IsOpen} routine={(_routine != null ? "running" : "idle")}");
        SetOpen(!IsOpen);
    }

    public void Open()
    {
        SetOpen(true);
    }

    public void Close()
    {
        SetOpen(false);
    }

    /// <summary>
    /// A request for the current state is ignored only when idle. During an animation it restarts
    /// from the current _t with the full duration.
    /// </summary>
    public void SetOpen(bool open)
    {
        // If already in desired state and not animating, ignore.
        if (IsOpen == open && _routine == null)
        {
            if (debug) Debug.Log($"SlidingDoorController[{name}].SetOpen: already in state={open} and idle; no action.");
            return;
        }

        if (debug) Debug.Log($"SlidingDoorController[{name}].SetOpen: request open={open} (IsOpen={IsOpen})");

        // If we're changing direction, restart from the current pose for a seamless feel.
        IsOpen = open;

        if (_routine != null)
        {
            if (debug) Debug.Log($"SlidingDoorController[{name}].SetOpen: stopping existing routine");
            StopCoroutine(_routine);
        }

        float target = IsOpen ? 1f : 0f;
        // Starting from _t lets a reversal mid-animation continue from where the door is instead
        // of jumping.
        _isClosing = target < _t;
        _routine = StartCoroutine(AnimateTo(target));
    }

    // --------

    private IEnumerator AnimateTo(float target)
    {
        float start = _t;
        float time = 0f;

        if (debug) Debug.Log($"SlidingDoorController[{name}].AnimateTo: start={start} target={target} duration={duration}");

        // Every run lasts duration seconds regardless of distance, so reversing at _t = 0.5 still
        // takes 0.7 s for half the travel. If duration is 0 or less, the loop is skipped.
        while (time < duration)
        {
            // Progress uses Time.deltaTime, so with timeScale 0 the door holds its pose mid-way.
            time += Time.deltaTime;
            float u = Mathf.Clamp01(time / duration);
            _t = Mathf.Lerp(start, target, u);
            ApplyPose(_t);
            yield return null;
        }

        // Sets the final pose exactly, including when the loop never ran.
        _t = target;
        ApplyPose(_t);

        if (debug) Debug.Log($"SlidingDoorController[{name}].AnimateTo: finished t={_t}");
        // Cleared last, so SetOpen sees the door as idle only once the pose is final.
        _routine = null;
    }

    private void SnapTo(float t)
    {
        _t = Mathf.Clamp01(t);
        ApplyPose(_t);
    }

    /// <summary>
    /// The pose is always rebuilt from the base pose for a given t, never applied incrementally, so
    /// the same t always gives the same pose.
    /// </summary>
    private void ApplyPose(float t)
    {
        // Convert local axes to world by transforming against the parent.
        // This lets you drag cubes onto a rotator rig; no Y-axis assumptions.
        Vector3 outwardAxis = localOutward.sqrMagnitude > 0.0001f ? localOutward.normalized : Vector3.zero;
        // Axes shorter than 0.01 (squared length 0.0001) count as zero and drop their term.
        Vector3 backAxis    = localBack.sqrMagnitude    > 0.0001f ? localBack.normalized    : Vector3.zero;
        Vector3 upAxis      = localUp.sqrMagnitude      > 0.0001f ? localUp.normalized      : Vector3.zero;

        // Evaluate per-curve phases: phases progress 0→1.
        float po = EvaluateCurvePhase(outwardCurve, t, outwardPhaseOffsetOpen, /*closing*/ false);
        // The phase starts after the offset and is stretched over the rest. With offset 0.06, t =
        // 0.5 gives (0.5 − 0.06) / 0.94 ≈ 0.47, and t ≤ 0.06 gives 0.
        float pb = EvaluateCurvePhase(backCurve,    t, backPhaseOffsetOpen,   /*closing*/ false);
        float pl = EvaluateCurvePhase(liftCurve,    t, 0f,                    /*closing*/ false);
        float pt = EvaluateCurvePhase(tiltCurve,    t, 0f,                    /*closing*/ false);

        float sideMul = GetSideMultiplier();
        float backSign = invertBack ? -1f : 1f;

        // Defaults on the Right side at t = 1: outward (1,0,0)·1 plus back (0,0,−1)·(−10) gives
        // (1, 0, 10). Lift adds 0.
        Vector3 offset =
              outwardAxis * (outwardDistance * sideMul * po)
            + backAxis    * (slideDistance   * backSign   * pb)
            + upAxis      * (liftDistance                 * pl);

        Quaternion tilt = Quaternion.AngleAxis(tiltAngle * pt, (localTiltAxis.sqrMagnitude > 0.0001f ? localTiltAxis.normalized : Vector3.up));

        // Apply using local transforms so it works when parented inside rigs.
        // Start from the cached local pose (relative to its original parent)
        Vector3 localPosNow = _baseLocalPos + offset;
        // Multiplying on the right tilts about the door's own local axis, not the parent's.
        Quaternion localRotNow = _baseLocalRot * tilt;

        door.localPosition = localPosNow;
        door.localRotation = localRotNow;
    }

    /// <summary>
    /// Evaluate a curve for a given overall open/close fraction t.
    /// - Opening: t in [0,1], phase progresses with curve from 0→1 after offset.
    /// - Closing: t in [1,0], phase progresses with inverted phase (same time span as open), e.g. reverse order.
    /// offset: fraction of the first animation that must be completed before this phase starts.
    /// </summary>
    private float EvaluateCurvePhase(AnimationCurve curve, float t, float offset, bool closing)
    {
        if (curve == null) return 0f;
        // The clamp plus the divisor floor of 1e-4 keep an offset of 1 from dividing by zero. At
        // that offset the phase never advances.
        offset = Mathf.Clamp01(offset);

        // Closing: progress goes 1→0 for overall t; we invert t so the same "forward" timing applies
        // but in reverse order. Example: Outward(open) then Back(open) -> on close Back first, then Outward.
        if (!closing)
        {
            // Opening: phase time increases from 0 as t goes 0→1
            float rawPhaseT = (t - offset) / Mathf.Max(1f - offset, 1e-4f);
            rawPhaseT = Mathf.Clamp01(rawPhaseT);
            // The result is clamped, so curve keys that overshoot cannot push the door past its
            // closed or open offsets.
            return Mathf.Clamp01(curve.Evaluate(rawPhaseT));
        }
        else
        {
            // Closing: invert overall t, then compute phase with same offset, clamp to [0,1]
            float rawPhaseT = (1f - t - offset) / Mathf.Max(1f - offset, 1e-4f);
            // Mirrors both t and the curve, so the endpoints match the opening branch: t = 0 gives
            // 1 − curve(1), and t = 1 gives 1 − curve(0).
            rawPhaseT = Mathf.Clamp01(rawPhaseT);
            // Evaluate curve then invert phase (1 - f) for closing, reverse order
            return 1f - Mathf.Clamp01(curve.Evaluate(rawPhaseT));
        }
    }

    /// <summary>
    /// Draws the closed-to-open path in edit mode too. It evaluates the curves without phase
    /// offsets or tilt, so it can differ from the runtime path.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        // Can run before Awake in edit mode, so door is resolved here as well.
        if (door == null) door = transform;

        // Compute base pose relative to parent
        Vector3 originLocal = Application.isPlaying ? _baseLocalPos : door.localPosition;
        // In play mode the door has already moved, so the cached base pose is the origin. In edit
        // mode the current pose is.
        Quaternion originLocalRot = Application.isPlaying ? _baseLocalRot : door.localRotation;

        Vector3 outwardAxis = localOutward.sqrMagnitude > 0.0001f ? localOutward.normalized : Vector3.zero;
        Vector3 backAxis    = localBack.sqrMagnitude    > 0.0001f ? localBack.normalized    : Vector3.zero;
        Vector3 upAxis      = localUp.sqrMagnitude      > 0.0001f ? localUp.normalized      : Vector3.zero;

        // Draw a quick path preview from closed (t=0) to open (t=1) relative to parent
        Gizmos.color = Color.yellow;
        // Without a parent, local coordinates are already world coordinates.
        Vector3 prevWorld = door.parent ? door.parent.TransformPoint(originLocal) : originLocal;
        int segments = 20;
        for (int i = 1; i <= segments; i++)
        {
            float u = i / (float)segments;
            float po = Mathf.Clamp01(outwardCurve.Evaluate(u));
            float pb = Mathf.Clamp01(backCurve.Evaluate(u));
            float pl = Mathf.Clamp01(liftCurve.Evaluate(u));

            float sideMul = GetSideMultiplier();
            float backSign = invertBack ? -1f : 1f;

            Vector3 offsetLocal = originLocal
                + outwardAxis * (outwardDistance * sideMul * po)
                + backAxis    * (slideDistance   * backSign   * pb)
                + upAxis      * (liftDistance                 * pl);

            Vector3 nextWorld = door.parent ? door.parent.TransformPoint(offsetLocal) : offsetLocal;
            Gizmos.DrawLine(prevWorld, nextWorld);
            prevWorld = nextWorld;
        }
    }

    // Helpers ---------------------------------------------------------

    private float GetSideMultiplier()
    {
        switch (side)
        {
            case SideOption.Left:  return -1f;
            case SideOption.Right: return  1f;
            case SideOption.Auto:
            default:
                Transform t = door != null ? door : transform;
                // Auto reads the door's current local X on every pose update. An X of exactly 0
                // counts as right.
                return (t.localPosition.x < 0f) ? -1f : 1f;
        }
    }
}
