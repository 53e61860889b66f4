/*
 * Swings a door transform around a hinge pivot between a closed angle of zero and openAngle,
 * animated by a coroutine. Normalized progress _t (0 closed, 1 open) is mapped through angleCurve
 * to an angle. _currentAngle records how far the door has already turned, so each step applies
 * only the difference with RotateAround. Awake makes sure a pivot exists, Start puts the door in
 * its start state, and SetOpen, ToggleOpen, Open and Close restart the animation from the current
 * _t.
 */
using UnityEngine;

// Modell-basierte Luken-/Klappen-Steuerung:
// - Eine Klappe (door) wird um einen Pivot-Transform rotiert.
// - Der Pivot liegt am Scharnier und bestimmt die Rotationsachse (localAxis).
// - Die Tür muss sich im Moment des Klickens nicht exakt am Scharnier befinden; die Rotation
//   wird um den Pivotpunkt und die durch den Pivot definierte Achse ausgeführt.
//
// Hinweis: Wenn der Pivot nicht gesetzt ist, wird ein Pivot am Startpunkt der Tür erzeugt.
public class HatchDoorController : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    [Tooltip("Das Transform, das rotiert (meist die Klappe selbst).")]
    Transform door;
    [Tooltip("Pivot/Hinge-Transform am Scharnier (Rotationspunkt).")]
    public Transform pivot;

    [Header("Rotation")]
    [SerializeField]
    [Tooltip("Rotationsachse in LOCAL SPACE des Pivot (z.B. (1,0,0) = lokale X-Achse).")]
    Vector3 localAxis = Vector3.right;
    [SerializeField]
    [Tooltip("Winkel für 'offen' (in Grad). Positiv oder negativ je nach gewünschter Richtung.")]
    float openAngle = -75f;

    [Header("Animation")]
    [SerializeField]
    [Tooltip("Gesamtdauer (Sekunden) von ganz zu → ganz auf.")]
    float duration = 0.55f;
    [SerializeField]
    [Tooltip("Winkel-Verlauf (0..1). 0 = geschlossen, 1 = offen.")]
    AnimationCurve angleCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [Tooltip("(Veraltet) Wurde früher für konstante Drehgeschwindigkeit genutzt. Jetzt bestimmt 'duration' + 'angleCurve' die Bewegung.")]
    float speedDegPerSec = 120f;

    [Header("State")]
    [SerializeField]
    [Tooltip("Startzustand beim Play.")]
    bool startOpen;

    [Header("Debug")]
    private bool debug = false;

    /// <summary>
    /// Holds the requested target state: SetOpen sets it as soon as an animation starts, not when
    /// it ends.
    /// </summary>
    public bool IsOpen { get; private set; }

    /// <summary>
    /// Degrees already applied relative to the closed pose; every rotation is a relative delta, so
    /// this must match the door's actual turn.
    /// </summary>
    private float _currentAngle;
    /// <summary>
    /// Kept when an animation is interrupted, so a reversal continues from the current position.
    /// </summary>
    private float _t;
    /// <summary>
    /// Null when idle; SetOpen uses this to tell a finished state from one still animating.
    /// </summary>
    private Coroutine _animRoutine;

    void Reset()
    {
        door = transform;
    }

    void Awake()
    {
        if (door == null) door = transform;

        // If no pivot assigned, create a temporary one at the door's initial position so the controller receives
        // a stable reference. This also simplifies per-instance setup in scenes where the pivot was not assigned.
        if (pivot == null)
        {
            Debug.LogWarning($"[HatchDoorController] Kein Pivot gesetzt an '{name}'. Erstelle temporären Pivot am Tür-Startpunkt.");
            // The pivot takes the door's world pose and its parent, keeping world pose, so the
            // hinge sits at the door origin and does not rotate along with the door.
            var p = new GameObject(name + "_Pivot_Auto");
            p.transform.SetPositionAndRotation(door.position, door.rotation);
            p.transform.SetParent(door.parent, true);
            pivot = p.transform;
        }
    }

    void Start()
    {
        IsOpen = startOpen;
        _t = IsOpen ? 1f : 0f;
        // Example: startOpen true gives _t = 1, the default curve yields 1, and the angle is -75.
        float angle = Mathf.Lerp(0f, openAngle, Mathf.Clamp01(angleCurve.Evaluate(_t)));
        // _currentAngle is still 0 here, so the full angle is applied; this assumes the door is
        // placed closed in the scene.
        RotateToAbsolute(angle);
        _currentAngle = angle;

        if (debug) Debug.Log($"[HatchDoorController:{name}] Start: startOpen={startOpen} angle={_currentAngle} duration={duration}");
    }

    public void ToggleOpen()
    {
        if (debug) Debug.Log($"[HatchDoorController:{name}] ToggleOpen (IsOpen={IsOpen})");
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

    public void SetOpen(bool open)
    {
        // Returns early only when the state already matches and nothing is animating; a repeated
        // request during an animation restarts it toward the same target.
        if (IsOpen == open && _animRoutine == null)
        {
            if (debug) Debug.Log($"[HatchDoorController:{name}] SetOpen: already {(open ? "open" : "closed")} and idle");
            return;
        }

        if (debug) Debug.Log($"[HatchDoorController:{name}] SetOpen: request open={open} (IsOpen={IsOpen})");

        IsOpen = open;
        // Stopping the old coroutine keeps two routines from both adding deltas.
        if (_animRoutine != null)
            StopCoroutine(_animRoutine);

        _animRoutine = StartCoroutine(AnimateToT(IsOpen ? 1f : 0f));
    }

    System.Collections.IEnumerator AnimateToT(float targetT)
    {
        // Duration is fixed, so reversing at _t = 0.5 covers half the way in the full 0.55 s.
        float startT = _t;
        float time = 0f;
        // The axis is fixed for the whole run; a near-zero localAxis falls back to the pivot's
        // local X.
        var worldAxis = pivot.TransformDirection(localAxis.sqrMagnitude > 0.0001f
            ? localAxis.normalized
            : Vector3.right);

        if (debug) Debug.Log($"[HatchDoorController:{name}] Animate: startT={startT} targetT={targetT} duration={duration}");

        while (time < duration)
        {
            time += Time.deltaTime;
            // With duration zero or less the loop is skipped and the final snap below sets the end
            // angle at once.
            float k = Mathf.Clamp01(time / duration);
            _t = Mathf.Lerp(startT, targetT, k);
            float angleT = Mathf.Clamp01(angleCurve.Evaluate(_t));
            float targetAngle = Mathf.Lerp(0f, openAngle, angleT);
            // Applies only the change since the last frame, because RotateAround turns relative to
            // the current pose.
            float delta = targetAngle - _currentAngle;
            if (Mathf.Abs(delta) > 1e-4f)
            {
                door.RotateAround(pivot.position, worldAxis, delta);
                _currentAngle += delta;
            }

            yield return null;
        }

        // Snaps to the exact end angle, since the last frame may stop slightly short.
        _t = targetT;
        float finalAngleT = Mathf.Clamp01(angleCurve.Evaluate(_t));
        float finalAngle = Mathf.Lerp(0f, openAngle, finalAngleT);
        RotateToAbsolute(finalAngle);
        _currentAngle = finalAngle;
        if (debug) Debug.Log($"[HatchDoorController:{name}] Animate: finished t={_t} angle={_currentAngle}");
        _animRoutine = null;
    }

    /// <summary>
    /// Turns by the difference to _currentAngle but leaves it unchanged; callers must set it
    /// afterwards, or a later call rotates again.
    /// </summary>
    void RotateToAbsolute(float targetAngle)
    {
        var worldAxis = pivot.TransformDirection(localAxis.sqrMagnitude > 0.0001f
            ? localAxis.normalized
            : Vector3.right);

        float delta = targetAngle - _currentAngle;
        if (Mathf.Abs(delta) > 1e-4f)
        {
            door.RotateAround(pivot.position, worldAxis, delta);
        }
    }
}
