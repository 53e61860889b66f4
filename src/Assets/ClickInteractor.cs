using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Globale Klick-Quelle (einmal in der Szene): erkennt einen Klick (Drücken und Loslassen ohne Ziehen)
/// per Maus oder Touch, macht beim Loslassen einen Raycast in die Welt und meldet das Ergebnis über OnClick.
/// Input-Blockierung prüft sie nicht – das machen die Listener (DoorClickOpener, PanelBinder).
/// </summary>
public class ClickInteractor : MonoBehaviour
{
    public struct ClickInfo
    {
        public bool hasHit;
        public RaycastHit hit;
        public bool overUIOnRelease;
        public bool isTouch;
        public int pointerId;
    }

    /// <summary>
    /// Static, so listeners subscribe without a reference to this component. A listener stays
    /// referenced until it unsubscribes.
    /// </summary>
    public static event System.Action<ClickInfo> OnClick;

    [Header("Raycast")]
    [Tooltip("Kamera für Raycasts. Wenn leer, wird Camera.main verwendet.")]
    public Camera raycastCamera;

    [Tooltip("LayerMask für Raycast in die Welt")]
    public LayerMask interactableLayers = ~0;

    [Tooltip("Maximale Distanz für Raycast")]
    public float maxDistance = 500f;

    [Header("Klick")]
    [Tooltip("Ab dieser Bewegung (in Pixeln) zwischen Press und Release ist es ein Ziehen (dreht die OrbitCamera), kein Klick")]
    public float clickDragThreshold = 15f;

    private bool _mouseDown;
    private Vector2 _mouseDownPos;
    /// <summary>
    /// -1 means no finger is tracked.
    /// </summary>
    private int _touchId = -1;
    private Vector2 _touchDownPos;

    void Update()
    {
        // Solange ein Finger liegt, ist die Maus nur aus dem Touch simuliert: der Klick kommt über den Touch-Weg
        if (Input.GetMouseButtonDown(0) && Input.touchCount == 0)
        {
            _mouseDown = true;
            _mouseDownPos = Input.mousePosition;
        }
        // The flag ignores a release whose press was skipped because a finger was down.
        if (Input.GetMouseButtonUp(0) && _mouseDown)
        {
            _mouseDown = false;
            Release(_mouseDownPos, Input.mousePosition, false, -1);
        }

        // Touch: immer nur ein Finger zur Zeit
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch t = Input.GetTouch(i);
            // Further fingers that begin while one is tracked are ignored.
            if (t.phase == TouchPhase.Began && _touchId < 0)
            {
                _touchId = t.fingerId;
                _touchDownPos = t.position;
            }
            else if (t.fingerId == _touchId && (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled))
            {
                _touchId = -1;
                // A cancelled touch frees the slot without a click.
                if (t.phase == TouchPhase.Ended) Release(_touchDownPos, t.position, true, t.fingerId);
            }
        }
    }

    void Release(Vector2 downPos, Vector2 upPos, bool isTouch, int pointerId)
    {
        // Distance is in pixels. From (100, 100), a release at (110, 110) is 14.1 away, a click;
        // at (112, 110) it is 15.6, a drag.
        if ((upPos - downPos).magnitude >= clickDragThreshold) return; // Ziehen, kein Klick

        var info = new ClickInfo { isTouch = isTouch, pointerId = pointerId };
        Camera cam = raycastCamera != null ? raycastCamera : Camera.main;
        if (cam != null)
            info.hasHit = Physics.Raycast(cam.ScreenPointToRay(upPos), out info.hit, maxDistance, interactableLayers, QueryTriggerInteraction.Collide);

        EventSystem es = EventSystem.current;
        // The parameterless overload checks the mouse pointer, so touches pass their fingerId.
        info.overUIOnRelease = es != null && (isTouch ? es.IsPointerOverGameObject(pointerId) : es.IsPointerOverGameObject());

        OnClick?.Invoke(info);
    }
}
