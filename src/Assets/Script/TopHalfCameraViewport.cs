/*
 * Sets the attached camera's viewport rect from the chosen mode whenever the component is enabled
 * or an inspector value changes; Apply can also be called at runtime.
 */
using UnityEngine;

// Runs in Editor too so you can see it before pressing Play.
[ExecuteAlways]
[RequireComponent(typeof(Camera))]
public class TopHalfCameraViewport : MonoBehaviour
{
    public enum ViewportMode { FullScreen, TopHalf, Custom }

    [Tooltip("Welcher Viewport-Modus soll angewendet werden? Standard: FullScreen (ganzer Bildschirm)")]
    public ViewportMode mode = ViewportMode.FullScreen;

    [Tooltip("Wenn deaktiviert, wird das Rect nur im Playmode gesetzt.")]
    public bool applyInEditMode = true;

    // Für den eigenen Custom-Rect
    [Tooltip("Eigener Rect für Custom-Modus (x,y,width,height)")]
    public Rect customRect = new Rect(0, 0, 1, 1);

    void OnEnable() => Apply();

    void OnValidate() => Apply();

    public void Apply()
    {
        // In edit mode with applyInEditMode off, the camera rect is left as it is.
        if (!Application.isPlaying && !applyInEditMode) return;

        var cam = GetComponent<Camera>();

        switch (mode)
        {
            case ViewportMode.FullScreen:
                cam.rect = new Rect(0f, 0f, 1f, 1f);
                break;
            case ViewportMode.TopHalf:
                // Viewport y counts up from the bottom, so y 0.5 and height 0.5 cover the upper
                // half.
                cam.rect = new Rect(0f, 0.5f, 1f, 0.5f);
                break;
            case ViewportMode.Custom:
                // customRect is used as entered, without clamping.
                cam.rect = customRect;
                break;
        }
    }
}
