using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PortraitAndTopHalfSetup : MonoBehaviour
{
    [Tooltip("Nur für Standalone nützlich. Auf Mobile wird die nat. Auflösung verwendet.")]
    public bool setStandaloneResolution = true;

    [Header("Viewport")]
    [Tooltip("Wenn aktiviert, rendert die Kamera nur die obere Bildschirmhälfte (wie vorher). Standard: aus - volle Ansicht behalten.")]
    public bool setTopHalfViewport = false;

    void Awake()
    {
        // Im Hochformat bleiben
        Screen.orientation = ScreenOrientation.Portrait;

        // Optionale Standardauflösung für Editor/Desktop (schmaler Breite, 9:16); auf Mobile bleibt die native
#if UNITY_STANDALONE || UNITY_EDITOR
        if (setStandaloneResolution)
        {
            Screen.SetResolution(1080, 1920, FullScreenMode.Windowed);
        }
#endif

        // Kamera so anpassen, dass sie nur die obere Hälfte des Bildschirms rendert (nur wenn gewünscht)
        Camera cam = GetComponent<Camera>();
        if (setTopHalfViewport)
        {
            cam.rect = new Rect(0f, 0.5f, 1f, 0.5f);
        }
    }
}
