using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mache ein UI-Element "pass-through" für Raycasts: Pointer geht durch zu darunterliegendem UI.
/// - Auf MouseCapture/ Container GameObject hängen (der viele Container enthält).
/// - Setzt beim Hinzufügen im Editor (Reset) Graphic.raycastTarget = false.
///
/// Platzieren: Script auf das Parent-Image (z.B. MouseCapture).
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Graphic))]
public class UIPassThroughRaycast : MonoBehaviour, ICanvasRaycastFilter
{
    [Tooltip("Wenn true, blockiert dieses UI-Element KEINE Raycasts (Pointer geht durch auf darunter liegende UI-Elemente).")]
    public bool passThrough = true;

    // ICanvasRaycastFilter: return false => this element does NOT block raycasts.
    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        return !passThrough;
    }

    // Optional helper (in editor) to force raycastTarget off for this GO:
    void Reset()
    {
        var g = GetComponent<Graphic>();
        if (g != null) g.raycastTarget = false;
    }
}
