using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Auf dem gleichen GameObject wie ein UI Button anbringen.
/// Loggt bei Click folgende Infos:
///  - Screen-Pointer-Position (x, y)
///  - Name des Button-GameObjects
/// </summary>
[RequireComponent(typeof(Button))]
public class UIButtonClickLogger : MonoBehaviour
{
    private Button _btn;
    public bool logPointerStates = true;
    void Awake()
    {
        _btn = GetComponent<Button>();
        _btn.onClick.AddListener(OnButtonClicked);
    }

    void OnDestroy()
    {
        if (_btn != null) _btn.onClick.RemoveListener(OnButtonClicked);
    }

    void OnButtonClicked()
    {
        // Pointer ist das echte Input (UI system) Ergebnis bei Click
        Vector2 screenPointer = Input.mousePosition;

        Debug.Log($"{nameof(UIButtonClickLogger)}: Button.onClick fired at screen={screenPointer} (button='{gameObject.name}').");
    }
}
