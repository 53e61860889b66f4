using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// Debugger: Logget alle UI-Elemente unter dem Pointer (RaycastAll).
/// Platziere diese Komponente auf einem GameObject in der Szene (z.B. leeres GameObject "UIRaycastDebugger").
/// Setze `logOnMouseDown`/`logOnMouseUp` nach Bedarf.
/// </summary>
public class UIRaycastDebugger : MonoBehaviour
{
    public bool logOnMouseDown = true;
    public bool logOnMouseUp = true;

    void Update()
    {
        if (logOnMouseDown && Input.GetMouseButtonDown(0))
            LogUIUnderPointer("MouseDown");
        if (logOnMouseUp && Input.GetMouseButtonUp(0))
            LogUIUnderPointer("MouseUp");
    }

    void LogUIUnderPointer(string phase)
    {
        var es = EventSystem.current;
        if (es == null)
        {
            Debug.Log("UIRaycastDebugger: No EventSystem in scene.");
            return;
        }

        var ped = new PointerEventData(es) { position = Input.mousePosition };
        var results = new List<RaycastResult>();
        es.RaycastAll(ped, results);

        if (results.Count == 0)
        {
            Debug.Log($"UIRaycastDebugger {phase}: No UI under pointer.");
            return;
        }

        // Zeige alle Treffer in Reihenfolge (die erste ist typischerweise oben)
        for (int i = 0; i < results.Count; i++)
        {
            var r = results[i];
            Debug.Log($"UIRaycastDebugger {phase}: hit UI='{r.gameObject.name}' (module={r.module?.GetType().Name}, distance={r.distance}, index={i})");
        }
    }
}
