using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Beispiel-Script das zeigt, wie andere Skripte die Input-Blockierung respektieren können.
/// </summary>
public class InputBlockingExample : MonoBehaviour
{
    void Update()
    {
        // Prüfe vor der Verarbeitung von Input
        if (Input.GetMouseButtonDown(0) && DoorCameraViewController.CanProcessInput())
        {
            // Hier wird Input normal verarbeitet
            Debug.Log("Mausklick verarbeitet!");
        }
        
        // Oder direkter mit der IsInputBlocked-Property
        if (Input.GetMouseButtonDown(1) && !DoorCameraViewController.IsInputBlocked)
        {
            Debug.Log("Rechtsklick verarbeitet!");
        }
    }
    
    // Beispiel für UI-Button-Interaktion
    public void OnUIButtonClicked()
    {
        if (!DoorCameraViewController.CanProcessInput())
        {
            Debug.Log("Button-Klick wurde blockiert, da Türansicht aktiv ist.");
            return;
        }
        
        Debug.Log("UI-Button wurde geklickt und verarbeitet!");
    }
    
    // Für Raycast-basierte Interaktionen
    void HandleRaycastInteraction()
    {
        if (!DoorCameraViewController.CanProcessInput())
            return;
            
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
            {
                Debug.Log($"Interaktion mit: {hit.collider.name}");
            }
        }
    }
}
