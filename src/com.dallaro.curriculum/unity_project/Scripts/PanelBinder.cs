/*
 * Opens and closes UI panels when world objects are clicked. Awake hides each binding's panel (or
 * only its content root) and both child views, and maps every target transform and its descendants
 * to that binding. ClickInteractor events pass through filters for blocked input, repeat events in
 * one frame and UI clicks. The hit is then resolved by walking up its parents to a mapped
 * transform. Each instance shows at most one binding, tracked in _current: the shown one is hidden
 * before another is shown, and doors or hatches are toggled first. Static methods reach every live
 * instance through s_instances to switch or reset child views, which are remembered per binding
 * and re-applied on each Show.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Only one PanelBinder per GameObject, but several can exist on different objects; all of them
/// register in s_instances and are reached by the static methods.
/// </summary>
[DisallowMultipleComponent]
public class PanelBinder : MonoBehaviour
{
    /// <summary>
    /// One panel together with the scene objects that open it. Binding objects are used as
    /// dictionary keys by reference, so the same instance identifies the panel in _targetLookup,
    /// _panelRootLookup and _bindingViewState.
    /// </summary>
    [System.Serializable]
    public class Binding
    {
        [Tooltip("Root GameObject des UI-Panels (wird an/aus geschaltet)")]
        public GameObject panelRoot;

        [Tooltip("Optionaler Content-Root innerhalb des Panels. Wenn gesetzt und 'Nur Content toggeln' aktiv ist, wird nur dieses Objekt an/aus geschaltet – der Panel-Root (z.B. Background/Headline) bleibt aktiv.")]
        public GameObject contentRoot;

        [Tooltip("Wenn aktiviert und 'contentRoot' gesetzt ist, wird nur 'contentRoot' an/aus geschaltet, nicht 'panelRoot'.")]
        public bool toggleContentOnly = false;

        /// <summary>
        /// defaultChild and secondChild are shown one at a time: SetBindingChildViewInternal
        /// activates one and deactivates the other, and the global reset counts a binding only when
        /// both are set.
        /// </summary>
        [Header("Optional: Child-Ansichten innerhalb des Panels")]
        [Tooltip("Standard-Unterelement dieses Panels, das beim Öffnen angezeigt wird.")]
        public GameObject defaultChild;

        [Tooltip("Zweites Unterelement dieses Panels, das z.B. nach Abschluss eines Chats angezeigt wird.")]
        public GameObject secondChild;

        /// <summary>
        /// Each listed object and all of its descendants at Awake time are mapped. Children added
        /// later are still found, because resolution walks up through parents.
        /// </summary>
        [Tooltip("Liste der Ziel-Objekte in der Szene mit Collider (z.B. BoxCollider), die angeklickt werden können. Alle diese Objekte aktivieren das gleiche Panel.")]
        public List<GameObject> targetObjects = new List<GameObject>();
    }

    [Header("Einstellungen")]
    [Tooltip("Kamera für Raycasts. Wenn leer, wird Camera.main verwendet.")]
    public Camera raycastCamera;

    [Tooltip("LayerMask für Raycast in die Welt")]
    public LayerMask interactableLayers = ~0;

    [Tooltip("Maximale Distanz für Raycast")]
    public float maxDistance = 500f;

    [Tooltip("Maximale Bewegung (in Pixeln) zwischen Press und Release, damit es noch als Klick zählt")]
    public float clickDragThreshold = 15f;

    [Tooltip("Klicks über UI ignorieren (EventSystem)")]
    public bool ignoreClicksOverUI = true;

    [Tooltip("Zusätzliche Debug-Ausgaben")]
    public bool debug = false;

    [Header("Bindings")]
    [Tooltip("Liste aus PanelRoot <-> TargetObject Zuweisungen")]
    public List<Binding> bindings = new List<Binding>();

    /// <summary>
    /// Transform to binding, filled by MapTransformAndChildren. The first binding to claim a
    /// transform keeps it, so with overlapping targets the earlier entry in the bindings list wins.
    /// </summary>
    private readonly Dictionary<Transform, Binding> _targetLookup = new Dictionary<Transform, Binding>();
    /// <summary>
    /// Lets the static SetPanelChildView find a binding by its panelRoot; holds only bindings from
    /// the inspector list that have a panelRoot.
    /// </summary>
    private readonly Dictionary<GameObject, Binding> _panelRootLookup = new Dictionary<GameObject, Binding>();
    /// <summary>
    /// Remembered child view per binding, so a panel reopened by Show comes back in the view that
    /// was chosen while it was hidden.
    /// </summary>
    private readonly Dictionary<Binding, PanelChildView> _bindingViewState = new Dictionary<Binding, PanelChildView>();
    /// <summary>
    /// Static registry shared by every PanelBinder: filled in Awake, emptied in OnDestroy, and
    /// iterated by the static lookup and reset methods.
    /// </summary>
    private static readonly List<PanelBinder> s_instances = new List<PanelBinder>();
    /// <summary>
    /// Binding currently shown by this instance, or null; only Show and HideCurrent write it.
    /// </summary>
    private Binding _current;
    /// <summary>
    /// Frame number of the last click accepted for processing; the start value of -1 keeps the
    /// first real frame from looking like a repeat.
    /// </summary>
    private int _lastProcessedFrame = -1;
    private Transform _pressHitTransform = null;
    /// <summary>
    /// When set, ProcessClick(Vector2) acts on this binding instead of raycasting at the release
    /// position.
    /// </summary>
    private Binding _pressBinding = null;
    private Vector2 _pressScreenPos;

    [Header("Global Reset")]
    [Tooltip("Globaler Reset-Button, der alle Panels mit Default- und Second-Child auf Default zurücksetzt")]
    public Button globalResetButton;

    void Awake()
    {
        // The Contains check keeps the registry free of duplicate entries for this instance.
        if (!s_instances.Contains(this)) s_instances.Add(this);

        // Resolved once here, so a camera tagged MainCamera after Awake is not picked up.
        if (raycastCamera == null) raycastCamera = Camera.main;

        // Clearing first makes the maps reflect only the current bindings list.
        _targetLookup.Clear();
        _panelRootLookup.Clear();

        foreach (var b in bindings)
        {
            if (b != null)
            {
                // Wenn toggleContentOnly aktiviert ist, sollte standardmäßig nur der Content ausgeschaltet werden.
                if (b.toggleContentOnly && b.contentRoot != null)
                {
                    // Exceptions from SetActive are swallowed so that one faulty binding does not
                    // stop the setup of the remaining ones.
                    try { b.contentRoot.SetActive(false); } catch { }
                }
                else if (b.panelRoot != null)
                {
                    try { b.panelRoot.SetActive(false); } catch { }
                }

                // Both child views start inactive; Show turns on the remembered one through
                // ApplyBindingChildView.
                if (b.defaultChild != null) { try { b.defaultChild.SetActive(false); } catch { } }
                if (b.secondChild != null) { try { b.secondChild.SetActive(false); } catch { } }
                // Every non-null binding starts in the Default view.
                _bindingViewState[b] = PanelChildView.Default;

                // A binding without targets cannot be opened by a click, but with a panelRoot it
                // is still reachable through SetPanelChildView.
                if (b.targetObjects != null && b.targetObjects.Count > 0)
                {
                    foreach (var obj in b.targetObjects)
                    {
                        if (obj != null)
                        {
                            MapTransformAndChildren(obj.transform, b);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("PanelBinder: Binding has no targetObjects assigned (panelRoot=" +
                        (b.panelRoot != null ? b.panelRoot.name : "<null>") + ").");
                }

                // When two bindings share a panelRoot, only the first one in the list is
                // registered here.
                if (b.panelRoot != null && !_panelRootLookup.ContainsKey(b.panelRoot))
                {
                    _panelRootLookup.Add(b.panelRoot, b);
                }
            }
        }

        // Fallback: if no bindings were registered, try auto-registering SlidingDoorController instances
        if (_targetLookup.Count == 0)
        {
            Debug.Log("PanelBinder: No target bindings registered.");
            // Scans the scene for door controllers only when no binding registered a single
            // transform.
            var doors = FindObjectsOfType<SlidingDoorController>();
            if (doors != null && doors.Length > 0)
            {
                Debug.Log($"PanelBinder: Auto-registering {doors.Length} SlidingDoorController(s) as bindings (fallback).");
                foreach (var door in doors)
                {
                    if (door == null) continue;
                    var go = door.gameObject;
                    // The synthetic binding has no panelRoot and goes only into _targetLookup, not
                    // into bindings, _panelRootLookup or _bindingViewState; Show on it activates
                    // no panel but still sets _current.
                    var b = new Binding { panelRoot = null, targetObjects = new List<GameObject> { go } };
                    MapTransformAndChildren(go.transform, b);
                    Debug.Log($"PanelBinder: Auto-registered door '{go.name}' for SlidingDoorController '{door.name}'.");
                }
            }
        }
        else
        {
            // One log line per mapped transform, descendants included, so a target with three
            // children produces four lines.
            foreach (var kv in _targetLookup)
            {
                string targets = kv.Value.targetObjects != null && kv.Value.targetObjects.Count > 0
                    ? string.Join(", ", kv.Value.targetObjects.ConvertAll(obj => obj != null ? obj.name : "<null>"))
                    : "<none>";
                Debug.Log($"PanelBinder: Registered binding for transform='{kv.Key.name}' -> panelRoot=" +
                    (kv.Value.panelRoot != null ? kv.Value.panelRoot.name : "<null>") +
                    " targetObjects=[" + targets + "]");
            }
        }

        if (globalResetButton != null)
        {
            // Paired with RemoveListener in OnDestroy. The listener resets child views in every
            // registered instance, not just this one.
            globalResetButton.onClick.AddListener(ResetAllPanelsToDefault);
            Debug.Log("PanelBinder: Global Reset Button verdrahtet");
        }
    }

    void OnDestroy()
    {
        // Removing the entry keeps the static methods from reaching this binder after it is
        // destroyed.
        s_instances.Remove(this);

        if (globalResetButton != null)
        {
            globalResetButton.onClick.RemoveListener(ResetAllPanelsToDefault);
        }
    }

    /// <summary>
    /// Rekursives Mapping von Transforms auf ein Binding. 
    /// Parent + alle Children bekommen den gleichen Binding-Verweis.
    /// </summary>
    private void MapTransformAndChildren(Transform root, Binding b)
    {
        // Null guard; for a valid root, each call maps the root and then recurses into every
        // child.
        if (root == null || b == null) return;

        // An existing mapping is kept, so a transform already claimed by an earlier binding is not
        // reassigned.
        if (!_targetLookup.ContainsKey(root))
        {
            _targetLookup.Add(root, b);
        }

        // Recursion depth equals hierarchy depth; every descendant present at call time gets the
        // same binding.
        for (int i = 0; i < root.childCount; i++)
        {
            MapTransformAndChildren(root.GetChild(i), b);
        }
    }

    void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable means a disabled binder ignores
        // clicks, and the static event keeps no delegate to it afterwards.
        ClickInteractor.OnClick += OnGlobalClick;
    }

    void OnDisable()
    {
        ClickInteractor.OnClick -= OnGlobalClick;
    }

    private void OnGlobalClick(ClickInteractor.ClickInfo info)
    {
        // Filters run in order: blocked input, repeat in the same frame, UI; only a click passing
        // all three reaches ProcessClick.
        if (DoorCameraViewController.IsInputBlocked)
        {
            if (debug) Debug.Log("PanelBinder: Input blocked by DoorCameraViewController; ignoring click.");
            return;
        }

        // Avoid double-processing in the same frame if multiple events somehow fire
        if (_lastProcessedFrame == Time.frameCount)
        {
            if (debug) Debug.Log("PanelBinder: Skipping duplicate event this frame.");
            return;
        }
        // The frame is recorded before the UI check, so a second event in the same frame is
        // dropped even when the first one was ignored for being over UI.
        _lastProcessedFrame = Time.frameCount;

        // Debug: log all click events for diagnostics
        if (debug)
        {
            Debug.Log($"PanelBinder: OnGlobalClick (hasHit={info.hasHit}, overUI={info.overUIOnRelease}, isTouch={info.isTouch}, pointer={info.pointerId})");
        }

        if (ignoreClicksOverUI)
        {
            // Uses the UI state reported with the click at release instead of querying the
            // EventSystem here.
            if (info.overUIOnRelease)
            {
                if (debug) Debug.Log("PanelBinder: Ignored click due to UI.");
                return;
            }
        }

        ProcessClick(info);
    }

    private bool IsPointerOverUI(int fingerId = -1)
    {
        // Returns false when UI filtering is off or no EventSystem exists. A fingerId of 0 or more
        // queries that touch; otherwise the default mouse pointer is checked.
        if (!ignoreClicksOverUI) return false;

        EventSystem es = EventSystem.current;
        if (es == null) return false;
        if (fingerId >= 0) return es.IsPointerOverGameObject(fingerId);
        return es.IsPointerOverGameObject();
    }

    private void CachePressBinding(Vector2 screenPos)
    {
        // All three press fields are reset first, so a press that hits nothing leaves no binding
        // from an earlier press.
        _pressScreenPos = screenPos;
        _pressHitTransform = null;
        _pressBinding = null;

        if (raycastCamera == null) return;
        Ray ray = raycastCamera.ScreenPointToRay(screenPos);
        // Trigger colliders count as hits; the ray is limited to interactableLayers and
        // maxDistance.
        if (Physics.Raycast(ray, out RaycastHit hit, maxDistance, interactableLayers, QueryTriggerInteraction.Collide))
        {
            _pressHitTransform = hit.collider.transform;
            _pressBinding = ResolveBindingFromHit(_pressHitTransform);
            if (_pressBinding != null)
            {
                string targets = _pressBinding.targetObjects != null && _pressBinding.targetObjects.Count > 0
                    ? string.Join(", ", _pressBinding.targetObjects.ConvertAll(obj => obj != null ? obj.name : "<null>"))
                    : "<none>";
                Debug.Log($"PanelBinder: Cached press binding at {screenPos} for transform='{_pressHitTransform.name}' -> panelRoot=" +
                    (_pressBinding.panelRoot != null ? _pressBinding.panelRoot.name : "<null>") +
                    " targetObjects=[" + targets + "]");
            }
        }
    }

    private void ProcessClick(Vector2 screenPos)
    {
        // Without a camera no ray can be built, so the click is dropped and any open panel stays
        // as it is.
        if (raycastCamera == null) return;

        Debug.Log($"PanelBinder: ProcessClick called with screenPos={screenPos} using camera={(raycastCamera != null ? raycastCamera.name : "<null>")}");

        // Use cached press binding if available
        if (_pressBinding != null)
        {
            Debug.Log($"PanelBinder: Using cached press binding for transform='{_pressHitTransform?.name}'");
            // Clicking the binding that is already shown hides it, which makes a target act as an
            // on/off toggle.
            if (_pressBinding == _current)
            {
                Debug.Log("PanelBinder: Same cached binding clicked again -> Hiding current panel (toggle off).");
                HideCurrent();
            }
            else
            {
                // Hiding first keeps at most one panel of this instance active.
                HideCurrent();
                string targets = _pressBinding.targetObjects != null && _pressBinding.targetObjects.Count > 0
                    ? string.Join(", ", _pressBinding.targetObjects.ConvertAll(obj => obj != null ? obj.name : "<null>"))
                    : "<none>";
                Debug.Log($"PanelBinder: Showing panel (cached). panelRoot={(_pressBinding.panelRoot != null ? _pressBinding.panelRoot.name : "<null>")}, targetObjects=[{targets}]");
                Show(_pressBinding);
            }
            return;
        }

        // No binding was cached at press time, so the ray is cast at the release position.
        Ray ray = raycastCamera.ScreenPointToRay(screenPos);
        if (Physics.Raycast(ray, out RaycastHit hit, maxDistance, interactableLayers, QueryTriggerInteraction.Collide))
        {
            var col = hit.collider;
            Debug.Log($"PanelBinder: Raycast hit collider='{col.name}', gameObject='{col.gameObject.name}', transform='{col.transform.name}', layer={col.gameObject.layer}, isTrigger={col.isTrigger}, point={hit.point}, distance={hit.distance}");

            Binding binding = ResolveBindingFromHit(hit.collider.transform);
            if (binding != null)
            {
                if (binding == _current)
                {
                    Debug.Log("PanelBinder: Same binding clicked again -> Hiding current panel (toggle off).");
                    HideCurrent();
                }
                else
                {
                    HideCurrent();
                    string targets = binding.targetObjects != null && binding.targetObjects.Count > 0
                        ? string.Join(", ", binding.targetObjects.ConvertAll(obj => obj != null ? obj.name : "<null>"))
                        : "<none>";
                    Debug.Log($"PanelBinder: Showing panel for binding. panelRoot={(binding.panelRoot != null ? binding.panelRoot.name : "<null>")}, targetObjects=[{targets}]");
                    Show(binding);
                }
            }
            else
            {
                // A hit on an unbound object closes the open panel, so clicking elsewhere in the
                // world dismisses it.
                Debug.Log("PanelBinder: Raycast hit has no panel binding. Hiding current panel if any.");
                HideCurrent();
            }
        }
        else
        {
            Debug.Log("PanelBinder: Raycast hit nothing. Hiding current if any.");
            HideCurrent();
        }
    }

    // Wird vom ClickInteractor mit enthaltener Hit-Info aufgerufen (passt zur GameObjectInteractionSetup)
    private void ProcessClick(ClickInteractor.ClickInfo info)
    {
        // Input blocking is checked here as well, so this method also respects it on its own.
        if (DoorCameraViewController.IsInputBlocked)
        {
            if (debug) Debug.Log("PanelBinder: Input blocked during ProcessClick");
            return;
        }

        // A miss dismisses the open panel.
        if (!info.hasHit)
        {
            if (debug) Debug.Log("PanelBinder: No hit -> HideCurrent()");
            HideCurrent();
            return;
        }

        // The collider is null-checked before taking its transform; a hit without one is treated
        // like a miss.
        var hitTransform = info.hit.collider != null ? info.hit.collider.transform : null;
        if (hitTransform == null)
        {
            if (debug) Debug.Log("PanelBinder: Hit without collider transform -> HideCurrent()");
            HideCurrent();
            return;
        }

        // Wenn wir eine Tür treffen, versucht PanelBinder nicht, das Panel zu öffnen/zu schließen,
        // sondern überlässt es dem eigens vorhandenen Open/Close-Mechanismus.
        var collider = info.hit.collider;
        // GetComponentInParent checks the collider's object and then its ancestors, so clicking
        // any child part of a door counts; when both controllers are present, the sliding door
        // takes precedence.
        SlidingDoorController door = collider.GetComponentInParent<SlidingDoorController>();
        HatchDoorController hatch = collider.GetComponentInParent<HatchDoorController>();
        bool isDoor = door != null || hatch != null;

        // Try to find a binding early so we can show panels for other objects (e.g. Flow)
        Binding binding = ResolveBindingFromHit(hitTransform);
        if (isDoor)
        {
            bool isOpen = (door != null) ? door.IsOpen : (hatch != null && hatch.IsOpen);

            // Prevent other gates from processing this click, then handle door open/close
            if (InputClickGate.TryLockThisFrame("doors"))
            {
                // Reached when this binder got the "doors" lock for the frame. The state read
                // before toggling decides the direction: an open door is closed and the panel
                // hidden; a closed one is opened.
                if (isOpen)
                {
                    if (debug) Debug.Log($"PanelBinder: Door is open -> closing and hiding panel (hit '{GetSafeName(hitTransform)}')");
                    // Exceptions from the controller are swallowed, and the panel is hidden either
                    // way.
                    try { if (door != null) door.Close(); else if (hatch != null) hatch.Close(); } catch { }
                    HideCurrent();
                    return;
                }
                else
                {
                    if (debug) Debug.Log($"PanelBinder: Door is closed -> opening and showing panel if bound (hit '{GetSafeName(hitTransform)}')");
                    try { if (door != null) door.Open(); else if (hatch != null) hatch.Open(); } catch { }

                    // Unlike ordinary targets there is no toggle-off here: if this binding is
                    // already current it is hidden and shown again. Without a binding, the current
                    // panel stays visible.
                    if (binding != null)
                    {
                        HideCurrent();
                        if (debug) Debug.Log($"PanelBinder: Show panel for door opening -> panelRoot={GetSafeName(binding.panelRoot)}");
                        Show(binding);
                        return;
                    }
                    return;
                }
            }
            else
            {
                // Door already processed by another gate this frame -> just hide if it's closed
                if ((door != null && door.IsOpen) || (hatch != null && hatch.IsOpen))
                {
                    // The lock was already taken this frame, so the door state read here is the
                    // one after the other handler's toggle. Open with a binding shows it, open
                    // without a binding does nothing, and closed hides.
                    if (binding != null)
                    {
                        if (debug) Debug.Log($"PanelBinder: Door toggled by other to OPEN -> Show panel for binding {GetSafeName(binding.panelRoot)}");
                        HideCurrent();
                        Show(binding);
                        return;
                    }
                }
                else
                {
                    if (debug) Debug.Log("PanelBinder: Door toggled by other to CLOSED -> HideCurrent()");
                    HideCurrent();
                }
                return;
            }
        }

        // Not a door: resolve binding and show/hide normally
        if (binding != null)
        {
            // Wenn dasselbe Binding erneut geklickt wird → toggeln (schließen)
            if (binding == _current)
            {
                if (debug) Debug.Log("PanelBinder: Same binding clicked again -> HideCurrent() (toggle off)");
                HideCurrent();
                return;
            }

            // Switching to a different binding hides the old panel before the new one is shown.
            HideCurrent();
            if (debug) Debug.Log($"PanelBinder: Show panel for hit '{GetSafeName(hitTransform)}' -> panelRoot={GetSafeName(binding.panelRoot)}");
            Show(binding);
            return;
        }

        // No binding for this hit -> hide
        if (debug) Debug.Log("PanelBinder: No binding for hit -> HideCurrent()");
        // The hit has no binding, so whatever panel is open gets closed.
        HideCurrent();
    }

    /// <summary>
    /// Sucht ein gültiges Binding anhand des getroffenen Transforms.
    /// Nutzt die vorregistrierten TargetObjects (_targetLookup) und durchläuft dabei die Parent-Hierarchie.
    /// </summary>
    private Binding ResolveBindingFromHit(Transform hit)
    {
        // Checks the hit transform, then each parent, and returns the binding of the nearest
        // mapped one. For example, a hit on an unmapped child under a mapped object returns that
        // object's binding; past the scene root the result is null.
        if (hit == null) return null;

        for (Transform cur = hit; cur != null; cur = cur.parent)
        {
            if (_targetLookup.TryGetValue(cur, out var bind))
            {
                return bind;
            }
        }

        return null;
    }

    private void Show(Binding b)
    {
        if (b == null)
        {
            return;
        }

        Debug.Log($"PanelBinder.Show: Showing binding with panelRoot={GetSafeName(b.panelRoot)} contentRoot={GetSafeName(b.contentRoot)} toggleContentOnly={b.toggleContentOnly} defaultChild={GetSafeName(b.defaultChild)} secondChild={GetSafeName(b.secondChild)}");

        // In content-only mode panelRoot is turned on as well, so the content is visible even if
        // the root was inactive; HideCurrent later turns off only contentRoot and leaves the root
        // active.
        if (b.toggleContentOnly && b.contentRoot != null)
        {
            // Nur Content toggeln: Panel-Root bleibt aktiv (z.B. Background/Headline)
            if (b.panelRoot != null)
            {
                Debug.Log($"PanelBinder.Show: Setting panelRoot '{GetSafeName(b.panelRoot)}' to active (toggleContentOnly mode)");
                try { b.panelRoot.SetActive(true); } catch { }
            }
            Debug.Log($"PanelBinder.Show: Setting contentRoot '{GetSafeName(b.contentRoot)}' to active");
            try { b.contentRoot.SetActive(true); } catch { }
        }
        else if (b.panelRoot != null)
        {
            Debug.Log($"PanelBinder.Show: Setting panelRoot '{GetSafeName(b.panelRoot)}' to active");
            try { b.panelRoot.SetActive(true); } catch { }
        }

        Debug.Log("PanelBinder.Show: Applying child view for binding");
        // Restores the remembered Default or Second view each time the panel opens.
        ApplyBindingChildView(b);

        // Recorded last, so the next click can compare against this binding for toggle-off.
        _current = b;
        Debug.Log($"PanelBinder.Show: Set _current to binding with panelRoot={GetSafeName(b.panelRoot)}");
    }

    private void HideCurrent()
    {
        // Mirrors the mode choice in Show. Child views are left as they are, so the remembered
        // view stays intact; _current is cleared even when nothing was shown.
        if (_current != null)
        {
            if (_current.toggleContentOnly && _current.contentRoot != null)
            {
                try { _current.contentRoot.SetActive(false); } catch { }
            }
            else if (_current.panelRoot != null)
            {
                try { _current.panelRoot.SetActive(false); } catch { }
            }
        }
        _current = null;
    }

    // ------------------------------------------------------------------------
    // Unterstützung für doppelte Ansichten (Default vs Second) INNERHALB eines Panels
    // ------------------------------------------------------------------------

    public enum PanelChildView
    {
        Default,
        Second
    }

    public static bool HasBindingForTransform(Transform t)
    {
        // Returns true if any live instance resolves the transform itself or one of its ancestors
        // to a binding.
        if (t == null) return false;
        for (int i = 0; i < s_instances.Count; i++)
        {
            var inst = s_instances[i];
            if (inst == null) continue;
            if (inst.HasBindingInstance(t)) return true;
        }
        return false;
    }

    private bool HasBindingInstance(Transform t)
    {
        return ResolveBindingFromHit(t) != null;
    }

    /// <summary>
    /// Wählt für ein Panel-Root GameObject aus, welche Child-Ansicht angezeigt wird.
    /// Beispiel:
    ///   PanelBinder.SetPanelChildView(optionsRoot, PanelBinder.PanelChildView.Second);
    /// </summary>
    public static void SetPanelChildView(GameObject panelRoot, PanelChildView view)
    {
        Debug.Log($"PanelBinder.SetPanelChildView: Called with panelRoot={panelRoot?.name ?? "<null>"} view={view}");

        // Without a panelRoot there is nothing to look up; the call only logs.
        if (panelRoot == null) return;

        // The first instance that knows this panelRoot handles it and the loop stops, so one call
        // updates a single binding even if several instances share the root.
        for (int i = 0; i < s_instances.Count; i++)
        {
            var inst = s_instances[i];
            if (inst == null) continue;
            if (!inst._panelRootLookup.TryGetValue(panelRoot, out var b)) continue;

            Debug.Log($"PanelBinder.SetPanelChildView: Found binding for panelRoot '{panelRoot.name}' in instance '{inst.name}'");
            inst.SetBindingChildViewInternal(b, view);
            return;
        }

        // Reached when no registered instance has this panelRoot, for example a binding without a
        // panelRoot or a root that is not in any bindings list.
        Debug.LogWarning("PanelBinder.SetPanelChildView: Kein Binding für panelRoot '" + panelRoot.name + "' gefunden.");
    }

    /// <summary>
    /// Setzt die Child-Ansicht eines Panels auf Default zurück.
    /// Beispiel:
    ///   PanelBinder.ResetPanelToDefault(optionsRoot);
    /// </summary>
    public static void ResetPanelToDefault(GameObject panelRoot)
    {
        // Shortcut for SetPanelChildView with Default.
        SetPanelChildView(panelRoot, PanelChildView.Default);
    }

    // ------------------------------------------------------------------------

    private void SetBindingChildViewInternal(Binding b, PanelChildView view)
    {
        if (b == null)
        {
            return;
        }
        
        Debug.Log($"PanelBinder.SetBindingChildViewInternal: Setting view={view} for binding with panelRoot={GetSafeName(b.panelRoot)} defaultChild={GetSafeName(b.defaultChild)} secondChild={GetSafeName(b.secondChild)}");
        
        // Stored before anything is activated, so a hidden panel keeps the choice; the children
        // are switched right away, but they stay invisible until Show activates the panel root.
        _bindingViewState[b] = view;

        // Example: for Second, showDefault is false, so defaultChild goes inactive and secondChild
        // active. A missing child is simply skipped.
        bool showDefault = (view == PanelChildView.Default);

        if (b.defaultChild != null)
        {
            Debug.Log($"PanelBinder.SetBindingChildViewInternal: Setting defaultChild '{GetSafeName(b.defaultChild)}' to active={showDefault}");
            try { b.defaultChild.SetActive(showDefault); } catch { }
        }
        if (b.secondChild != null)
        {
            Debug.Log($"PanelBinder.SetBindingChildViewInternal: Setting secondChild '{GetSafeName(b.secondChild)}' to active={!showDefault}");
            try { b.secondChild.SetActive(!showDefault); } catch { }
        }
    }

    private void ApplyBindingChildView(Binding b)
    {
        if (b == null)
        {
            return;
        }

        // Falls back to Default for bindings that have no stored view, such as the door bindings
        // created in Awake.
        if (!_bindingViewState.TryGetValue(b, out var view))
        {
            view = PanelChildView.Default;
        }

        SetBindingChildViewInternal(b, view);
    }

    // Hilfsmethode um sicher auf Namen von potentiell zerstörten GameObjects zuzugreifen
    private string GetSafeName(GameObject obj)
    {
        // Unity's overloaded == treats a destroyed object as null, so it also yields "<null>"; the
        // catch covers any exception thrown while reading the name.
        if (obj == null) return "<null>";
        try { return obj.name; }
        catch { return "<destroyed>"; }
    }

    private string GetSafeName(Transform obj)
    {
        if (obj == null) return "<null>";
        try { return obj.name; }
        catch { return "<destroyed>"; }
    }

    /// <summary>
    /// Setzt ALLE Panels mit Default- und Second-Child auf Default zurück.
    /// Sucht automatisch alle Bindings und reset der Child-Ansichten.
    /// Kann aus Unity via Button, aus Code oder aus anderen Skripten aufgerufen werden.
    /// </summary>
    public void ResetAllPanelsToDefault()
    {
        // Although this is an instance method, it resets every registered instance. The total
        // counts only bindings that have both child views.
        Debug.Log("=== PanelBinder.ResetAllPanelsToDefault: RESETTING ALL PANELS TO DEFAULT ===");

        int resetCount = 0;
        for (int i = 0; i < s_instances.Count; i++)
        {
            var inst = s_instances[i];
            if (inst != null)
            {
                resetCount += inst.ResetAllBindingsToDefaultInternal();
            }
        }

        Debug.Log($"=== PanelBinder.ResetAllPanelsToDefault: RESET COMPLETED - {resetCount} panels reset ===");
    }

    /// <summary>
    /// Interne Methode: Setzt alle Bindings auf Default zurück.
    /// Wird von ResetAllPanelsToDefault und ResetAllPanelsGlobally verwendet.
    /// </summary>
    private int ResetAllBindingsToDefaultInternal()
    {
        int resetCount = 0;

        foreach (var b in bindings)
        {
            // Bindings with only one child view are skipped, and their stored view is left
            // unchanged.
            if (b != null && b.defaultChild != null && b.secondChild != null)
            {
                Debug.Log($"PanelBinder.ResetAllBindingsToDefaultInternal: Resetting binding with panelRoot={GetSafeName(b.panelRoot)} to default");
                // Only the child views change; whether a panel itself is active, and _current, are
                // not touched.
                SetBindingChildViewInternal(b, PanelBinder.PanelChildView.Default);
                resetCount++;
            }
        }

        return resetCount;
    }

    /// <summary>
    /// Statische Methode: Setzt ALLE Panels im gesamten System auf Default zurück.
    /// Kann von überall auf der Szene aufgerufen werden via:
    ///   PanelBinder.ResetAllPanelsGlobally();
    /// </summary>
    public static void ResetAllPanelsGlobally()
    {
        // Does the same per-instance reset as ResetAllPanelsToDefault, but needs no instance
        // reference.
        Debug.Log("PanelBinder.ResetAllPanelsGlobally: Starting global panel reset");
        int totalResetCount = 0;
        
        for (int i = 0; i < s_instances.Count; i++)
        {
            var inst = s_instances[i];
            if (inst != null)
            {
                totalResetCount += inst.ResetAllBindingsToDefaultInternal();
            }
        }

        // The instance count in the log includes every registry entry, also those with no
        // qualifying bindings.
        Debug.Log($"PanelBinder.ResetAllPanelsGlobally: Completed - {totalResetCount} panels reset across {s_instances.Count} instances");
    }
}
