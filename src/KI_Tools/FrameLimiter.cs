/*
 * Sets the frame cap and vsync, and renders less often through OnDemandRendering once there has
 * been no input for idleSeconds or the window has lost focus. Update tracks the last input and
 * switches between the idle and active render intervals while focused. Losing focus turns vsync
 * off, caps at 15 fps and renders at most every second frame. Regaining focus restores the
 * configured caps.
 */
using UnityEngine;

public class FrameLimiter : MonoBehaviour
{
    [Header("Ziel-FPS (wirksam wenn VSync aus oder wirkungslos ist)")]
    [Tooltip("0 = unbegrenzt (nicht empfohlen). Typisch 60 oder 120.")]
    public int targetFPS = 60;

    [Header("VSync")]
    [Tooltip("1 = Every V Blank, 2 = Every Second V Blank, 0 = aus")]
    public int vSyncCount = 1;

    [Header("Leerlauf-Drosselung (Editor & Build)")]
    [Tooltip("Sekunden ohne Eingabe, bevor Rendering gedrosselt wird.")]
    public float idleSeconds = 5f;
    [Tooltip("Render-Intervall im Idle: 1=jedes Frame, 2=jede 2. Frame, 3=jede 3. Frame…")]
    public int idleRenderInterval = 2;
    [Tooltip("Render-Intervall bei Aktivität.")]
    public int activeRenderInterval = 1;

    /// <summary>
    /// Uses unscaled time, so changes to timeScale do not affect idle detection.
    /// </summary>
    float _lastInputTime;
    bool _hasFocus = true;

    void Awake()
    {
        ApplyCaps();
        _lastInputTime = Time.unscaledTime;
        UnityEngine.Rendering.OnDemandRendering.renderFrameInterval = activeRenderInterval;
    }

    void Update()
    {
        // Aktivität erkennen
        if (Input.anyKeyDown ||
            Mathf.Abs(Input.GetAxisRaw("Mouse X")) > 0f ||
            Mathf.Abs(Input.GetAxisRaw("Mouse Y")) > 0f)
        {
            // Any key press or mouse movement resets the idle timer.
            _lastInputTime = Time.unscaledTime;
        }

        // Example: with idleSeconds 5 and the last input at 10 s, the app counts as idle from 15
        // s.
        bool idle = (Time.unscaledTime - _lastInputTime) >= idleSeconds;

        // Render-Intervall dynamisch anpassen (ohne Fokus gilt das aus OnApplicationFocus)
        if (_hasFocus) UnityEngine.Rendering.OnDemandRendering.renderFrameInterval =
            idle ? Mathf.Max(1, idleRenderInterval)
                 : activeRenderInterval;
    }

    void OnApplicationFocus(bool hasFocus)
    {
        _hasFocus = hasFocus;
        if (!hasFocus)
        {
            // Vsync is switched off so the 15 fps target takes effect.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 15;
            UnityEngine.Rendering.OnDemandRendering.renderFrameInterval =
                Mathf.Max(2, idleRenderInterval);
        }
        else
        {
            ApplyCaps();
            UnityEngine.Rendering.OnDemandRendering.renderFrameInterval =
                activeRenderInterval;
        }
    }

    void ApplyCaps()
    {
        // Values outside 0..2 are clamped; a targetFPS of zero or less becomes -1.
        QualitySettings.vSyncCount = Mathf.Clamp(vSyncCount, 0, 2);
        // -1 = unbegrenzt; nur bei VSync aus wirksam.
        Application.targetFrameRate = (targetFPS <= 0) ? -1 : targetFPS;
    }
}
