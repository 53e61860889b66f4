// Stand-in für die Unity-Engine (kein Unity-Code): UI-Layout, Raycasts auf Graphics, Buttons und Events.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100, 100), pivot = new Vector2(0.5f, 0.5f);

        // Rechteck in Bildschirmpixeln; ein Wurzel-Canvas füllt den Bildschirm.
        internal Rect screenRect
        {
            // Unlike Unity, this rectangle ignores scale, rotation and canvas scaling.
            get
            {
                if (!(parent is RectTransform p) || GetComponent<Canvas>() != null) return new Rect(0, 0, Screen.width, Screen.height);
                Rect r = p.screenRect;
                float minX = r.x + r.width * anchorMin.x, maxX = r.x + r.width * anchorMax.x;
                float minY = r.y + r.height * anchorMin.y, maxY = r.y + r.height * anchorMax.y;
                float w = maxX - minX + sizeDelta.x, h = maxY - minY + sizeDelta.y;
                float x = minX + (maxX - minX) * pivot.x + anchoredPosition.x - w * pivot.x;
                float y = minY + (maxY - minY) * pivot.y + anchoredPosition.y - h * pivot.y;
                return new Rect(x, y, w, h);
            }
        }

        /// <summary>Ecken (unten links, oben links, oben rechts, unten rechts); bei einem Overlay-Canvas in Bildschirmpixeln.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = screenRect;
            corners[0] = new Vector3(r.x, r.y, 0); corners[1] = new Vector3(r.x, r.y + r.height, 0);
            corners[2] = new Vector3(r.x + r.width, r.y + r.height, 0); corners[3] = new Vector3(r.x + r.width, r.y, 0);
        }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;

        // Wie Unity: CanvasGroups ohne blocksRaycasts und ICanvasRaycastFilter am Objekt oder darüber schließen aus.
        internal bool Raycast(Vector2 sp)
        {
            if (!isActiveAndEnabled || !raycastTarget || !rectTransform.screenRect.Contains(sp)) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (var c in t.gameObject.components)
                {
                    if (c is CanvasGroup g && g.enabled && !g.blocksRaycasts) return false;
                    if (c is ICanvasRaycastFilter f && !(c is Behaviour b && !b.enabled) && !f.IsRaycastLocationValid(sp, null)) return false;
                }
            return true;
        }
    }

    public class Image : Graphic { }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        internal bool IsInteractable()
        {
            if (!isActiveAndEnabled || !interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup g && g.enabled && !g.interactable) return false;
            return true;
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        // Oberstes zuerst: was in der Hierarchie später kommt, liegt oben.
        internal void Raycast(PointerEventData data, List<RaycastResult> results)
        {
            foreach (var g in GetComponentsInChildren<Graphic>().Reverse())
                if (g.Raycast(data.position)) results.Add(new RaycastResult { gameObject = g.gameObject, module = this });
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseRaycaster : MonoBehaviour { }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
    }

    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        Button _pressed;

        void OnEnable() => current = this;
        void OnDisable() { if (current == this) current = null; }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Hits are appended per raycaster in FindObjectsOfType order and are not sorted across
            // raycasters, unlike Unity, which sorts all results by sort order and depth.
            foreach (var r in FindObjectsOfType<GraphicRaycaster>())
                if (r.isActiveAndEnabled) r.Raycast(eventData, raycastResults);
        }

        public bool IsPointerOverGameObject(int pointerId = -1)
        {
            // This stub raycasts at the moment of the call, whereas in Unity the answer comes from
            // the input module's last processed pointer data.
            Vector2 pos = Input.mousePosition;
            if (pointerId >= 0)
            {
                if (!Input.touches.Any(t => t.fingerId == pointerId)) return false;
                pos = Input.touches.First(t => t.fingerId == pointerId).position;
            }
            return TopButton(pos, out _);
        }

        bool TopButton(Vector2 pos, out Button button)
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = pos }, results);
            button = results.Count > 0 ? results[0].gameObject.GetComponent<Button>() ?? results[0].gameObject.transform.parent?.GetComponentInParent<Button>() : null;
            return results.Count > 0;
        }

        // Eingabemodul: ein Mausklick (Drücken und Loslassen auf demselben Button) löst onClick aus.
        void Update()
        {
            // Unlike Unity, this stub needs no input module, and it reacts only to the left mouse
            // button, with no touch or keyboard submit.
            if (Input.GetMouseButtonDown(0)) TopButton(Input.mousePosition, out _pressed);
            if (Input.GetMouseButtonUp(0))
            {
                TopButton(Input.mousePosition, out var released);
                if (released != null && released == _pressed && released.IsInteractable()) released.onClick.Invoke();
                _pressed = null;
            }
        }
    }
}
