/*
 * Switches a camera to a fixed door view when a watched sliding door changes from closed to open,
 * and returns the camera to its saved pose when the restore button is clicked. Update compares
 * each door's IsOpen with the value from the previous frame, and a rising edge calls
 * SwitchToDoorView. That method saves the pose, FOV and orbit state, disables the orbit camera,
 * and either snaps to the view or starts LerpCamera. RestorePreviousView reverses this, either by
 * a hard cut or through RestoreCoroutine. The static IsInputBlocked flag stays true from the
 * switch until the restore completes, and other scripts read it to ignore clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// Hält Türzustand traditionell schlicht, steuert zusätzlich die Kamera:
/// Wenn beide Türen zwischen zwei Updates geschlossen bleiben, passiert nichts.
/// Sobald ein Wechsel auf "mind. eine Tür offen" erkannt wird, springt die Kamera auf die definierte
/// Tür-Ansicht (Position/Rotation/FOV), und ein Button wird aktiv, der beim Anklicken wieder
/// zur alten Pose zurückkehrt.
public class DoorCameraViewController : MonoBehaviour
{
    [Header("Camera References")]
    [Tooltip("Die zu steuernde Kamera. Leer = MainCamera.")]
    public Camera cam;
    [Tooltip("Optional: die OrbitCamera, falls vorhanden. Wird beim Tür-Blick temporär deaktiviert und beim Zurückspringen sauber resynchronisiert.")]
    public OrbitCamera orbitCamera;

    [Header("Tür-Controller (genau zwei)")]
    [Tooltip("Linke Seitentür (manuell zuweisen).")]
    public SlidingDoorController leftDoor;
    [Tooltip("Rechte Seitentür (manuell zuweisen).")]
    public SlidingDoorController rightDoor;

    [Tooltip("Falls beide leer sind: versuche automatisch, linke & rechte Tür zu finden.")]
    public bool autoFindDoors = true;

    [Header("Tür-Ansicht Links (wie bisher)")]
    [Tooltip("Optionales Transform mit gewünschter Tür-Ansicht (Position/Rotation) für die LINKE Tür. Praktisch: Leeres GameObject an gewünschte Kamerapose setzen.")]
    public Transform leftDoorViewPreset;
    [Tooltip("Falls kein Preset-Transform genutzt wird: Zielposition für LINKE Tür-Ansicht.")]
    public Vector3 leftDoorViewPosition;
    [Tooltip("Falls kein Preset-Transform genutzt wird: Zielrotation (Euler) für LINKE Tür-Ansicht.")]
    public Vector3 leftDoorViewEuler;

    [Header("Tür-Ansicht Rechts")]
    [Tooltip("Optionales Transform für die RECHTE Tür. Wenn leer, wird aus der linken Ansicht eine horizontale Spiegelung (Yaw invertiert) berechnet.")]
    public Transform rightDoorViewPreset;
    [Tooltip("Optional: Position für die RECHTE Tür, falls nicht aus links abgeleitet werden soll. Leer (0,0,0) = benutze linke Position.")]
    public Vector3 rightDoorViewPosition;
    [Tooltip("Optional: Rotation (Euler) für die RECHTE Tür. Leer (0,0,0) = aus links mit Yaw-Spiegelung ableiten.")]
    public Vector3 rightDoorViewEuler;

    // Feldblick wird zentral durch 'doorViewFOV' bestimmt
    [Header("Feldblick (beide)")]
    [Tooltip("Field of View (vertikal) für beide Tür-Ansichten. Beispiel: 40.5")]
    public float doorViewFOV = 40.5f;

    [Header("Übergang")]
    [Tooltip("Sofort schnappen (true) oder weich interpolieren (false)")]
    public bool instantSwitch = true;
    [Tooltip("Dauer der weichen Interpolation (Sekunden), falls instantSwitch=false.")]
    public float switchDuration = 0.35f;

    [Header("Zurück-Übergang")]
    [Tooltip("Wenn aktiv, wird beim Zurückkehren zur ursprünglichen Ansicht weich interpoliert.")]
    public bool smoothRestore = true;
    [Tooltip("Dauer der weichen Interpolation für das Zurückkehren (Sekunden).")]
    public float restoreDuration = 0.4f;

    [Header("UI: Zurück-Button")]
    [Tooltip("UI-Button, der während der Tür-Ansicht eingeblendet und beim Klick die ursprüngliche Kamerapose wiederherstellt.")]
    public Button restoreButton;
    [Tooltip("Soll der Button beim Start automatisch deaktiviert werden?")]
    public bool autoDisableButtonOnStart = true;
    [Tooltip("Optional: Panel, das mit dem Zurück-Button verbunden ist und ebenfalls aktiviert/deaktiviert wird.")]
    public GameObject restorePanel;

    [Header("Input Blocking")]
    [Tooltip("Soll während der Türansicht ein unsichtbarer Blocker über das gesamte UI gelegt werden, um andere Klicks zu verhindern?")]
    public bool blockInputDuringDoorView = true;
    [Tooltip("Referenz zum Input-Blocker GameObject. Wird automatisch erstellt, falls nicht gesetzt.")]
    public GameObject inputBlocker;
    
    // Statische Eigenschaft um von anderen Skripten abzufragen, ob Input blockiert ist
    public static bool IsInputBlocked { get; private set; }
    
    // Hilfsmethode für andere Skripte
    public static bool CanProcessInput()
    {
        // IsInputBlocked is static, so one flag is shared by every instance of this component;
        // with two controllers, whichever wrote last decides the value.
        return !IsInputBlocked;
    }

    // Zustände
    private bool _wasInitialized;
    /// <summary>
    /// These hold the door states seen in the previous Update. Only a change from false here to
    /// true now triggers a view switch, so a door held open fires once.
    /// </summary>
    private bool _lastOpenLeft;
    private bool _lastOpenRight;
    /// <summary>
    /// This is true from the switch until the restore finishes, including the whole restore
    /// interpolation. While it is set, further switch requests are ignored.
    /// </summary>
    private bool _doorViewActive;

    // Für weiche/harte Interpolation
    private Coroutine _transitionCo;

    // Sicherung der Ausgangspose
    private Vector3 _prevPos;
    /// <summary>
    /// The pose captured at the moment of switching. A restore returns here, and a later switch can
    /// overwrite it only after the restore has cleared the active flag.
    /// </summary>
    private Quaternion _prevRot;
    private float _prevFOV;
    /// <summary>
    /// Records whether the orbit camera was on before the switch, so a restore re-enables it only
    /// if it was enabled.
    /// </summary>
    private bool _prevOrbitEnabled;

    void Awake()
    {
        if (cam == null)
        {
            var main = Camera.main;
            if (main != null) cam = main;
        }

        if (orbitCamera == null && cam != null)
            orbitCamera = cam.GetComponent<OrbitCamera>();

        // The auto-search runs only when neither door is assigned, so assigning one door turns it
        // off. Doors are split by the sign of their world x: below zero counts as left, zero or
        // more counts as right. Per side, the first controller the search returns is kept; for
        // example, doors at x=-2 and x=3 become left and right.
        if (autoFindDoors && leftDoor == null && rightDoor == null)
        {
            var all = FindObjectsOfType<SlidingDoorController>();
            SlidingDoorController left = null;
            SlidingDoorController right = null;
            foreach (var d in all)
            {
                if (d == null) continue;
                if (d.transform.position.x < 0f)
                {
                    if (left == null) left = d;
                }
                else
                {
                    if (right == null) right = d;
                }
            }
            // Both fields are null inside this branch, so they simply take the found controllers,
            // which stay null if no door lies on that side.
            leftDoor = leftDoor ?? left;
            rightDoor = rightDoor ?? right;
        }
    }

    void Start()
    {
        // Seeding with the current state keeps a door that is already open at start from
        // triggering the view on the first Update.
        _lastOpenLeft = leftDoor != null && leftDoor.IsOpen;
        _lastOpenRight = rightDoor != null && rightDoor.IsOpen;
        _wasInitialized = true;

        if (restoreButton != null)
        {
            if (autoDisableButtonOnStart) restoreButton.gameObject.SetActive(false);
            // Removing before adding keeps this handler registered only once at runtime.
            restoreButton.onClick.RemoveListener(RestorePreviousView);
            restoreButton.onClick.AddListener(RestorePreviousView);
        }
        
        if (restorePanel != null && autoDisableButtonOnStart)
        {
            restorePanel.SetActive(false);
        }

        // Input Blocker erstellen falls aktiviert
        SetupInputBlocker();
    }

    void Update()
    {
        if (!_wasInitialized) return;

        // Transit-Erkennung nur bei Tür-Controllern
        if (leftDoor != null)
        {
            bool nowLeft = leftDoor.IsOpen;
            // The left door is checked first, so if both open in the same frame the left view wins
            // and the right call returns because a view is already active. The state is recorded
            // even while a view is active, so an opening then is dropped, not queued. Closing a
            // door never restores the view; only the button does.
            if (!_lastOpenLeft && nowLeft) SwitchToDoorView(true);
            _lastOpenLeft = nowLeft;
        }
        if (rightDoor != null)
        {
            bool nowRight = rightDoor.IsOpen;
            if (!_lastOpenRight && nowRight) SwitchToDoorView(false);
            _lastOpenRight = nowRight;
        }
    }

    /// <summary>Kann auch von SlidingDoorBridge o. Ä. aufgerufen werden (ohne Parameter = links).</summary>
    public void SwitchToDoorView()
    {
        // The parameterless overload always picks the left view.
        SwitchToDoorView(true); // Standard: linke Ansicht (abwärtskompatibel)
    }

    /// <summary>Schaltet gezielt auf die linke (true) oder rechte (false) Tür-Ansicht um.</summary>
    public void SwitchToDoorView(bool isLeft)
    {
        if (cam == null) return;
        // Returning here keeps the first saved pose; saving again would overwrite it with the door
        // view itself.
        if (_doorViewActive) return; // bereits aktiv -> still

        // Ausgangspose sichern
        _prevPos = cam.transform.position;
        _prevRot = cam.transform.rotation;
        _prevFOV = cam.fieldOfView;
        // This is captured before the next step disables the orbit camera; otherwise it would
        // always read false.
        _prevOrbitEnabled = (orbitCamera != null && orbitCamera.enabled);

        // Während Tür-Ansicht die OrbitCamera deaktivieren, damit sie nicht kämpft
        if (orbitCamera != null && orbitCamera.enabled)
            orbitCamera.enabled = false;

        // --- Ziel-Pose bestimmen (links gibt wie gehabt die bisherige Position; rechts spiegeln oder Preset) ---
        Vector3 tgtPos;
        Quaternion tgtRot;

        if (isLeft)
        {
            if (leftDoorViewPreset != null)
            {
                tgtPos = leftDoorViewPreset.position;
                tgtRot = leftDoorViewPreset.rotation;
            }
            else
            {
                tgtPos = leftDoorViewPosition;
                tgtRot = Quaternion.Euler(leftDoorViewEuler);
            }
        }
        else
        {
            // Rechte Ansicht
            if (rightDoorViewPreset != null)
            {
                tgtPos = rightDoorViewPreset.position;
                tgtRot = rightDoorViewPreset.rotation;
            }
            else
            {
                // Aus Links ableiten (voller Yaw-Flip)
                bool hasRightPos = rightDoorViewPosition != Vector3.zero;
                bool hasRightEuler = rightDoorViewEuler != Vector3.zero;

                // Linke Basis
                Vector3 baseLeftPos;
                Vector3 baseLeftEuler;
                if (leftDoorViewPreset != null)
                {
                    baseLeftPos = leftDoorViewPreset.position;
                    // Preset euler angles come back in the range 0 to 360. For example, 330 is
                    // negated to -330, which is the same yaw as 30, so the mirroring still works.
                    baseLeftEuler = leftDoorViewPreset.rotation.eulerAngles;
                }
                else
                {
                    baseLeftPos = leftDoorViewPosition;
                    baseLeftEuler = leftDoorViewEuler;
                }

                // Position
                if (hasRightPos) tgtPos = rightDoorViewPosition;
                else
                {
                    // ganz klare andere x position der Tür ansicht rechts
                    tgtPos = baseLeftPos;
                    // Without a right position, the left position is kept and only x is replaced
                    // by the fixed value. For example, left (2, 1.5, 4) gives (-6.8, 1.5, 4).
                    tgtPos.x = - 6.8f;
                }

                // Rotation: aus links per Yaw-Invert
                Vector3 eulerRight = hasRightEuler ? rightDoorViewEuler : baseLeftEuler;
                // Only a derived rotation is mirrored: negating the yaw turns left euler (10, 30,
                // 0) into (10, -30, 0). An explicit right rotation is used as given.
                if (!hasRightEuler)
                    eulerRight.y = -eulerRight.y; // volle horizontale Spiegelung
                tgtRot = Quaternion.Euler(eulerRight);
            }
        }

        // A non-positive duration also snaps, so no coroutine is started without time to run.
        if (instantSwitch || switchDuration <= 0f)
        {
            cam.transform.SetPositionAndRotation(tgtPos, tgtRot);
            cam.fieldOfView = doorViewFOV;
        }
        else
        {
            // Stopping a running interpolation first keeps two coroutines from writing to the
            // camera at once.
            StopTransition();
            _transitionCo = StartCoroutine(LerpCamera(cam, tgtPos, tgtRot, doorViewFOV, switchDuration));
        }

        // Both flags are set right away in either branch, before a smooth transition ends, so
        // input is also blocked during the movement.
        _doorViewActive = true;
        IsInputBlocked = true;

        // Button sichtbar schalten
        if (restoreButton != null) restoreButton.gameObject.SetActive(true);
        if (restorePanel != null) restorePanel.SetActive(true);
    }

    IEnumerator LerpCamera(Camera c, Vector3 pos, Quaternion rot, float fov, float dur)
    {
        // Start values are read when the coroutine begins, so an interrupted transition continues
        // from wherever the camera was left.
        Vector3 sp = c.transform.position;
        Quaternion sr = c.transform.rotation;
        float sf = c.fieldOfView;

        float t = 0f;
        while (t < 1f)
        {
            // Progress grows by frame time divided by duration. With 0.35 s at 60 fps, each step
            // adds about 0.048, so the move takes roughly 21 frames. Max keeps a zero duration
            // from dividing by zero.
            t += Time.deltaTime / Mathf.Max(dur, 0.0001f);
            // SmoothStep eases in and out, and Clamp01 keeps the last overshooting step from going
            // past 1.
            float e = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t));
            c.transform.position = Vector3.Lerp(sp, pos, e);
            c.transform.rotation = Quaternion.Slerp(sr, rot, e);
            c.fieldOfView = Mathf.Lerp(sf, fov, e);
            yield return null;
        }

        // The final assignment lands exactly on the target, whatever the last frame computed.
        c.transform.SetPositionAndRotation(pos, rot);
        c.fieldOfView = fov;
        // Cleared on completion so StopTransition does not try to stop a finished coroutine.
        _transitionCo = null;
    }

    /// <summary>
    /// Stellt die vorher basierte Kamera-Transform + FOV + OrbitState wieder her.
    /// Wird vom UI-Button aufgerufen.
    /// </summary>
    public void RestorePreviousView()
    {
        if (cam == null) return;
        // Without an active door view there is no saved pose to return to, so the click does
        // nothing.
        if (!_doorViewActive) return;

        if (restoreButton != null) restoreButton.gameObject.SetActive(false);
        if (restorePanel != null) restorePanel.SetActive(false);

        if (smoothRestore && restoreDuration > 0f)
        {
            // The orbit camera stays disabled during the restore movement so it does not write to
            // the camera at the same time.
            if (orbitCamera != null && orbitCamera.enabled)
                orbitCamera.enabled = false;

            StopTransition();
            _transitionCo = StartCoroutine(RestoreCoroutine());
            return;
        }

        // Harter Schnitt
        cam.transform.SetPositionAndRotation(_prevPos, _prevRot);
        cam.fieldOfView = _prevFOV;
        
        // The orbit camera is synced to the restored pose before its saved enabled state is
        // applied. Any exception from the sync is swallowed, so the state and flags below are
        // still reset.
        if (orbitCamera != null)
        {
            // OrbitCamera "sauber" von Runtime-Pose übernehmen
            try { orbitCamera.SyncFromCurrentTransform(true); } catch { }
            orbitCamera.enabled = _prevOrbitEnabled;
        }

        // The flags clear only here, at the end of RestoreCoroutine, or on destroy or disable.
        _doorViewActive = false;
        IsInputBlocked = false;
    }

    IEnumerator RestoreCoroutine()
    {
        // Rückinterpolation zu gespeicherten Werten
        yield return LerpCamera(cam, _prevPos, _prevRot, _prevFOV, restoreDuration);

        // The nested yield runs LerpCamera to completion first. The door view counts as active
        // until the camera arrives, so door openings during the restore are ignored.
        if (orbitCamera != null)
        {
            try { orbitCamera.SyncFromCurrentTransform(true); } catch { }
            orbitCamera.enabled = _prevOrbitEnabled;
        }

        _doorViewActive = false;
        IsInputBlocked = false;
    }

    void StopTransition()
    {
        if (_transitionCo != null)
        {
            StopCoroutine(_transitionCo);
            _transitionCo = null;
        }
    }

    /// <summary>
    /// Erstellt einen unsichtbaren Blocker über das UI um Input zu blockieren.
    /// </summary>
    void SetupInputBlocker()
    {
        // Nothing is created when blocking is off or a blocker was already assigned in the
        // inspector.
        if (!blockInputDuringDoorView) return;
        if (inputBlocker != null) return; // bereits vorhanden

        // Suche nach einem Canvas
        var canvas = UnityEngine.Object.FindObjectOfType<Canvas>();
        // The blocker is parented to the first Canvas the search returns. With no Canvas, this
        // logs a warning and leaves inputBlocker null.
        if (canvas == null)
        {
            Debug.LogWarning("DoorCameraViewController: Kein Canvas gefunden für Input-Blocker. Blocker wird nicht erstellt.");
            return;
        }

        // Erstelle transparenten Blocker-GameObject
        inputBlocker = new GameObject("InputBlocker_DoorView");
        inputBlocker.transform.SetParent(canvas.transform, false);
        
        var rectTransform = inputBlocker.AddComponent<RectTransform>();
        // Anchors from 0 to 1 with a zero size delta stretch the rect over the whole parent
        // canvas.
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.sizeDelta = Vector2.zero;
        rectTransform.anchoredPosition = Vector2.zero;

        // Image Component hinzufügen (vollflächig, mit raycastTarget deaktiviert)
        var image = inputBlocker.AddComponent<Image>();
        // The image is fully transparent and has raycastTarget off, so it draws nothing and
        // receives no raycasts.
        image.color = new Color(0, 0, 0, 0); // vollständig transparent
        image.raycastTarget = false;
    }

    /// <summary>
    /// The static flag outlives this instance, so it is cleared here to keep other scripts from
    /// staying blocked.
    /// </summary>
    void OnDestroy()
    {
        // Cleanup: Input-Blockierung immer aufheben wenn Komponente zerstört wird
        IsInputBlocked = false;
    }

    void OnDisable()
    {
        // Cleanup: Input-Blockierung aufheben wenn Komponente deaktiviert wird
        if (_doorViewActive)
        {
            IsInputBlocked = false;
        }
    }
}
