/*
 * Toggles a door when a global click hits a collider below a sliding or hatch door controller. It
 * listens to the static ClickInteractor.OnClick event only while enabled. It rejects the click if
 * the door view blocks input or the "doors" channel of InputClickGate was already taken this
 * frame.
 */
using UnityEngine;

public class DoorClickOpener : MonoBehaviour
{
    [Tooltip("Zusätzliche Debug-Ausgaben")] public bool debug = true;

    void OnEnable()
    {
        ClickInteractor.OnClick += OnGlobalClick;
    }

    void OnDisable()
    {
        // Unsubscribing keeps the static event from calling a disabled or destroyed instance.
        ClickInteractor.OnClick -= OnGlobalClick;
    }

    void OnGlobalClick(ClickInteractor.ClickInfo info)
    {
        // Prüfe zuerst globale Input-Blockierung
        if (DoorCameraViewController.IsInputBlocked)
        {
            if (debug) Debug.Log("DoorClickOpener: Input blocked by DoorCameraViewController; ignoring click.");
            return;
        }

        if (debug) Debug.Log($"DoorClickOpener: OnGlobalClick (hasHit={info.hasHit}, overUI={info.overUIOnRelease}, isTouch={info.isTouch})");

        // Gate-Check: ignoriere, falls der Click in diesem Frame bereits verarbeitet wurde (verhindert Double-Toggle pro Frame)
        if (!InputClickGate.TryLockThisFrame("doors"))
        {
            if (debug) Debug.Log("DoorClickOpener: Gate locked by same frame, skipping to avoid double toggle");
            return;
        }

        // The frame lock is already taken at this point, so a click that hits nothing still uses
        // it.
        if (!info.hasHit)
        {
            if (debug) Debug.Log("DoorClickOpener: No hit");
            return;
        }

        var col = info.hit.collider;

        // The sliding controller is checked first, so a collider below both kinds toggles only the
        // sliding door.
        var slider = col.GetComponentInParent<SlidingDoorController>();
        if (slider != null)
        {
            if (debug) Debug.Log($"DoorClickOpener: Toggling SlidingDoorController on '{slider.name}' (hit '{col.name}')");
            slider.ToggleOpen();
            return;
        }

        var hatch = col.GetComponentInParent<HatchDoorController>();
        if (hatch != null)
        {
            if (debug) Debug.Log($"DoorClickOpener: Toggling HatchDoorController on '{hatch.name}' (hit '{col.name}')");
            hatch.ToggleOpen();
            return;
        }

        if (debug) Debug.Log($"DoorClickOpener: Hit '{col.name}' but no door controller in parents");
    }
}
