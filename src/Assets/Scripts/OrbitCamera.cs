// OrbitCamera.cs
// Third-person orbit camera
// - Left mouse button drag (Standalone/Editor)
// - Touch single-finger drag (Mobile)
// Smooth damping + pitch clamping included.

using UnityEngine;

[RequireComponent(typeof(Camera))]
public class OrbitCamera : MonoBehaviour
{
    [Header("Target")]
    public Transform target;
    [Tooltip("Wenn true, wird beim Start die aktuelle Kamera-Position zur Bestimmung von 'distance' verwendet. Wenn false, bleibt der im Inspector eingestellte Wert erhalten.")]
    public bool autoSetDistance = false;
    private float _lastObservedDistance;
    private Vector3 _lastObservedPosition;
    private Vector3 _lastExpectedPosition;
    float boostTimer = 0f;
    [Header("Orbit")]
    public float distance = 35f;
    // A single inputSensitivity is used by both mouse and touch drags.
    // 'sensitivity' stays but is hidden from the Inspector.
    [Header("Input")]
    [Tooltip("Einfacher, sichtbarer Sensitivitätsregler optimiert für Touchscreens.")]
    public float inputSensitivity = 0.15f; // UI Sensitivity (Touchdein Mass)
    [Header("Pitch Limits (in Grad)")]
    public float minPitch = 0f; // Unterstes Limit (bei Start-Pitch gesetzt)
    [HideInInspector] public float sensitivity = 120f;
    [HideInInspector] public float touchSensitivity = 0.15f;
    [HideInInspector] public float mouseSensitivityMultiplier = 5f;
    public float damping = 12f;
    [Header("Debugging")]
    [Tooltip("Aktiviere ausführliche Debug-Logs, um zu sehen, wer distance/position ändert.")]
    public bool debugEnable = true;
    [Tooltip("Sekündliche Statusausgabe (nur wenn debugEnable=true)")]
    public float debugLogInterval = 1f;

    [Header("Initial Boost (hidden)")]
    [HideInInspector] public float initialSensitivityMultiplier = 5f;
    [HideInInspector] public float initialBoostDuration = 0.5f;
    public float maxPitch = 65f;

    [Header("View Offset")]
    [Tooltip("Vertikaler Versatz (in Welt-Einheiten) des Dreh- und Blickzentrums während des Spiels. Positiv = nach oben.")]
    public float pivotVerticalOffset = 0f;
    [Tooltip("Alternativ: Bildverschiebung direkt in der Kamera-Projektion (normierter Wert). Positiv = Bild nach oben schieben (Auto erscheint höher). Verwende kleine Werte, z.B. 0.1..0.3.")]
    public float projectionVerticalOffset = 0f;
    [Tooltip("Wenn true, wird die Projektions-Verschiebung angewendet. Nutze dies, wenn du nur das Bild verschieben willst ohne das Welt-Pivot zu verändern.")]
    public bool useProjectionOffset = true;

    private float yaw, pitch;
    private float targetYaw, targetPitch;
    private Vector3 targetOffset;
    Vector3 initialOffset;
    private Camera _cam;
    private Matrix4x4 _originalProjection;
    private bool _projSaved = false;
    private bool _panelWasOpenLastFrame = false;
        // After a preset snap we ignore input briefly and only resume after mouse button release.
        // This prevents the first drag sample from registering and causing a jump.
    private float _ignoreInputUntil = 0f;
    private bool _ignoreUntilMouseRelease = false;
    // Temporarily allow pitch values below the configured minPitch after explicit preset snaps
    private float _allowPitchBelowMinUntil = 0f;
    // Public baseline angles recorded at startup for preset snapping
    [Tooltip("Yaw-Winkel beim Start (Grad). Wird für Preset-Snaps verwendet.")]
    public float initialYaw { get; private set; }
    [Tooltip("Pitch-Winkel beim Start (Grad). Kann für Preset-Snaps genutzt werden.")]
    public float initialPitch { get; private set; }

    // Drag detection: avoid treating clicks as drags which cause unintended small pans
    private bool _isPointerDown = false;
    private bool _isDragging = false;
    private Vector2 _pointerDownPos = Vector2.zero;
    private Vector2 _lastPointerPos = Vector2.zero;
    [Tooltip("Minimum pixel movement before a press is considered a drag (prevents click -> small unintended swipe)")]
    public float dragStartThreshold = 15f;

    void Reset()
    {
        // If no target assigned, try to find a likely car root (editor convenience)
        if (target == null)
        {
            GameObject g = GameObject.Find("Car") ?? GameObject.FindWithTag("Player");
            if (g != null) target = g.transform;
        }
    }

    void Awake()
    {
        if (target == null)
        {
            Debug.LogWarning("[OrbitCamera] Kein Target zugewiesen.");
            enabled = false;
            return;
        }

        Vector3 offset = transform.position - target.position;
        // If the user wants auto-distance, derive from current camera position; otherwise keep the inspector value
        if (autoSetDistance && offset.sqrMagnitude > 0.0001f)
            distance = offset.magnitude;

        // Compute yaw/pitch from actual offset (direction from target to camera)
        Vector3 dir = offset.normalized;
        pitch = Mathf.Asin(dir.y) * Mathf.Rad2Deg;
        yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        targetPitch = pitch;
        targetYaw = yaw;
        // Record initial angles for later preset snaps (absolute from world +Z)
        initialPitch = pitch;
        initialYaw = yaw;

        // The start pitch becomes the lower pitch limit
        minPitch = pitch;

        Vector3 adjustedPivot = target.position + Vector3.up * pivotVerticalOffset;
        transform.LookAt(adjustedPivot);
        // Cache camera and original projection matrix
        _cam = GetComponent<Camera>();
        if (_cam != null)
        {
            _originalProjection = _cam.projectionMatrix;
            _projSaved = true;
        }
        initialOffset = transform.position - target.position;
        // Initialize initial boost
        if (initialSensitivityMultiplier > 1f && initialBoostDuration > 0f)
        {
            boostTimer = initialBoostDuration;
        }
    }

    void Update()
    {
        if (target == null)
            return;
        // Block input if panel is open - completely ignore all drag movements
        if (DoorCameraViewController.IsInputBlocked)
            return;
        // Apply initial boost if active
        float currentSensitivity = sensitivity;
        float currentInputSensitivity = inputSensitivity;
        if (boostTimer > 0f)
        {
            currentSensitivity *= initialSensitivityMultiplier;
            currentInputSensitivity *= initialSensitivityMultiplier;
            boostTimer -= Time.deltaTime;
            if (boostTimer < 0f)
            {
                boostTimer = 0f;
            }
        }
        Vector2 delta = Vector2.zero;
    #if UNITY_STANDALONE || UNITY_EDITOR
        // Detect pointer down (start candidate) but don't treat motion as drag until threshold reached
        if (Input.GetMouseButtonDown(0))
        {
            _isPointerDown = true;
            _isDragging = false;
            _pointerDownPos = Input.mousePosition;
            _lastPointerPos = _pointerDownPos;
        }

        // While held down, update pointer position and check if we've exceeded threshold.
        // If a preset snap happened recently, ignore input until mouse is released to avoid
        // a single-frame sample being applied as a drag (the camera still moves to the snap pose).
        if (Input.GetMouseButton(0) && !(Time.unscaledTime < _ignoreInputUntil || _ignoreUntilMouseRelease))
        {
            if (_isPointerDown && !_isDragging)
            {
                float moveDist = (Input.mousePosition - (Vector3)_pointerDownPos).magnitude;
                if (moveDist >= dragStartThreshold)
                {
                    // treat as intentional drag
                    _isDragging = true;
                    if (debugEnable) Debug.Log($"[OrbitCamera] Drag started after moving {moveDist:0.0}px");
                }
                else
                {
                    // Not yet a drag — ignore this frame's input to avoid click -> tiny pan
                    // (the camera keeps following the target). Keep waiting until motion threshold reached
                }
            }

            if (_isDragging)
            {
                Vector2 newPointerPos = Input.mousePosition;
                delta = newPointerPos - _lastPointerPos;
                _lastPointerPos = newPointerPos;
                targetYaw += delta.x * currentInputSensitivity;
                targetPitch -= delta.y * currentInputSensitivity;
            }
        }

        // End pointer/drag on mouse-up
        if (Input.GetMouseButtonUp(0))
        {
            _isPointerDown = false;
            _isDragging = false;
            if (_ignoreUntilMouseRelease)
                _ignoreUntilMouseRelease = false;
        }
    #endif
    #if UNITY_ANDROID || UNITY_IOS
        if (Input.touchCount == 1)
        {
            var t = Input.GetTouch(0);
            if (t.phase == TouchPhase.Moved)
            {
                targetYaw += t.deltaPosition.x * currentInputSensitivity;
                targetPitch -= t.deltaPosition.y * currentInputSensitivity;
            }
        }
    #endif

        // After an explicit preset snap the pitch may stay below minPitch for a short time
        targetPitch = Mathf.Clamp(targetPitch, Time.unscaledTime < _allowPitchBelowMinUntil ? -89.9f : minPitch, maxPitch);

        yaw = Mathf.LerpAngle(yaw, targetYaw, 1f - Mathf.Exp(-damping * Time.deltaTime));
        pitch = Mathf.Lerp(pitch, targetPitch, 1f - Mathf.Exp(-damping * Time.deltaTime));

        float r = yaw * Mathf.Deg2Rad;
        float p = pitch * Mathf.Deg2Rad;

        Vector3 dirSmooth = new Vector3(
            Mathf.Sin(r) * Mathf.Cos(p),
            Mathf.Sin(p),
            Mathf.Cos(r) * Mathf.Cos(p)
        );
        Vector3 adjustedPivotCenter = target.position + Vector3.up * pivotVerticalOffset;
        _lastExpectedPosition = adjustedPivotCenter + dirSmooth * distance;
        transform.position = _lastExpectedPosition;
        // Keep the camera looking toward its pivot in world space (no eye projection shift)
        if (dirSmooth.sqrMagnitude > 1e-6f)
            transform.rotation = Quaternion.LookRotation(-dirSmooth, Vector3.up);
    }

    void OnPreCull()
    {
        // Apply an oblique projection offset to shift the rendered image vertically
        if (!useProjectionOffset || _cam == null)
            return;
        // Only apply in play mode to avoid editor-time changes
        if (!Application.isPlaying)
            return;

        if (!_projSaved)
        {
            _originalProjection = _cam.projectionMatrix;
            _projSaved = true;
        }

        Matrix4x4 shifted = _originalProjection;
        float normalizedShift = projectionVerticalOffset;
        // Only apply a vertical projection shift; horizontal remains 0
        shifted[0, 2] += 0f; // horizontal center
        shifted[1, 2] += normalizedShift; // vertical center
        _cam.projectionMatrix = shifted;
    }

    void OnDisable()
    {
        RestoreProjection();
    }

    void OnDestroy()
    {
        RestoreProjection();
    }

    void RestoreProjection()
    {
        if (_cam != null && _projSaved)
        {
            _cam.projectionMatrix = _originalProjection;
            _projSaved = false;
        }
    }

    /// <summary>
    /// Call only after an external script repositions this camera.
    /// Re-syncs orbit from world transform + target and optionally resets the projection baseline
    /// so OnPreCull starts from the current projection matrix.
    /// </summary>
    public void SyncFromCurrentTransform(bool resetProjectionBaseline = true)
    {
        if (target == null)
            return;

        Vector3 offFromTarget = transform.position - target.position;
        if (offFromTarget.sqrMagnitude > 0.0001f)
        {
            distance = offFromTarget.magnitude;
            Vector3 dir = offFromTarget.normalized;
            pitch = Mathf.Asin(dir.y) * Mathf.Rad2Deg;
            yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            // Freeze targets so holding same drag velocity next frame does not fight the new pose
            targetYaw = yaw;
            pitch = targetPitch = Mathf.Clamp(pitch, -89.9f, 89.9f);
        }

        Vector3 pivot = target.position + Vector3.up * pivotVerticalOffset;
        transform.LookAt(pivot);

        if (_cam == null)
            _cam = GetComponent<Camera>();

        if (_cam != null && resetProjectionBaseline)
        {
            _originalProjection = _cam.projectionMatrix;
            _projSaved = true;
        }
    }

    /// <summary>
    /// Snap the camera to some yaw offset (degrees) relative to the initial start yaw.
    /// Useful for preset snapping from external UI scripts. When keepPitch==true the
    /// current target pitch is kept; snapPitchDegrees sets an explicit pitch instead.
    /// </summary>
    public void SnapToYawFromStart(float offsetDegrees = 90f, bool keepPitch = true, float? snapPitchDegrees = null, float ignoreInputForSeconds = 0.35f)
    {
        // compute yaw relative to initial yaw so callers can supply signed offsets (e.g. +90 or -90)
        float angDiff = Mathf.DeltaAngle(0f, initialYaw);
        float absYaw = angDiff + offsetDegrees;
        targetYaw = absYaw;

        if (snapPitchDegrees.HasValue)
        {
            targetPitch = snapPitchDegrees.Value;
            // allow going below min pitch temporarily after explicit preset snap
            if (ignoreInputForSeconds > 0f)
                _allowPitchBelowMinUntil = Time.unscaledTime + ignoreInputForSeconds;
        }
        else if (!keepPitch)
        {
            targetPitch = initialPitch;
        }

        // Optionally ignore input for a very short time to avoid immediate user-induced
        // movement mixing with automated snaps (and to allow smooth arrival before
        // the user resumes dragging). Caller can tune ignoreInputForSeconds.
        if (ignoreInputForSeconds > 0f)
        {
            _ignoreInputUntil = Time.unscaledTime + ignoreInputForSeconds;
            _ignoreUntilMouseRelease = true;
        }
    }

    public void SnapToRightSide(float degrees = 90f, bool keepPitch = true, float ignoreInputForSeconds = 0.35f)
    {
        SnapToYawFromStart(degrees, keepPitch, null, ignoreInputForSeconds);
    }

    public void SnapToLeftSide(float degrees = -90f, bool keepPitch = true, float ignoreInputForSeconds = 0.35f) 
    {
        SnapToYawFromStart(degrees, keepPitch, null, ignoreInputForSeconds);
    }
}
