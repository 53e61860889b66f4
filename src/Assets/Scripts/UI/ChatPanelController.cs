using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

namespace DALDARIO.UI
{
    /// <summary>
    /// Generic chat panel controller that can handle multiple chat panels with different buttons.
    /// Controls the opening and closing of chat sequences when specific buttons are pressed.
    /// </summary>
    public class ChatPanelController : MonoBehaviour
    {
        [Header("UI Elements")]
        [Tooltip("Der Button, der gedrückt werden soll, um den Chat zu starten.")]
        public Button chatButton;

        [Header("Chat System")]
        [Tooltip("Das GameObject, welches den ChatSequenceController und die Chat-Nachrichten als Children enthält.")]
        public GameObject chatSequenceObject;

        [Header("Child Panel Switching")]
        [Tooltip("Soll nach dem Chat automatisch das zweite Child des Panels aktiviert werden?")]
        public bool enableChildSwitching = true;
        [Tooltip("Liste von GameObjects, die beim Öffnen des Chats aktiviert werden sollen (z.B. Hintergrund, Headline, Buttons).")]
        public List<GameObject> objectsToActivateOnChatOpen = new List<GameObject>();

        [Header("Panel Management (Optional)")]
        [Tooltip("Soll ein Panel-Wechsel stattfinden? Wenn aktiviert, wird das aktuelle Panel deaktiviert und das Agent Chat Panel aktiviert.")]
        public bool enablePanelSwitching = false;

        [Tooltip("Das ursprüngliche Panel, welches deaktiviert werden soll, wenn der Chat geöffnet wird (nur wenn Panel-Switching aktiviert ist).")]
        public GameObject originalPanel;

        [Tooltip("Das Panel-Root für das Child-Switching (sollte das Seitentür-Panel sein, das Default- und Second-Child hat).")]
        public GameObject panelRootForChildSwitching;

        [Tooltip("Der Schließ-Button im Agent Chat Panel (nur wenn Panel-Switching aktiviert ist).")]
        public Button closeChatButton;

        [Header("Optionale Einstellungen")]
        [Tooltip("Soll der Button deaktiviert werden, nachdem der Chat gestartet wurde?")]
        public bool disableButtonAfterStart = true;

        [Tooltip("Soll der Chat automatisch nach einer bestimmten Zeit wieder deaktiviert werden?")]
        public bool autoHideChatAfterSequence = false;

        [Tooltip("Zeit in Sekunden, nach der der Chat automatisch ausgeblendet wird (nur wenn autoHideChatAfterSequence aktiviert ist).")]
        public float autoHideDelay = 5f;

        // Private variablen
        private ChatSequenceController _chatSequenceController;
        private bool _chatIsOpen = false;
        private Coroutine _autoHideRoutine;

        // Static property that emits true when ANY chat is active
        public static bool IsAnyChatActive { get; private set; } = false;

        /// <summary>
        /// Runs in Awake so the sequence controller's panel root and the completion listener are
        /// set before any Start. The sequence's onSequenceCompleted must not be null at this point.
        /// </summary>
        private void Awake()
        {
            // Hole die ChatSequenceController-Komponente vom zugewiesenen GameObject
            if (chatSequenceObject != null)
            {
                _chatSequenceController = chatSequenceObject.GetComponent<ChatSequenceController>();
                if (_chatSequenceController == null)
                {
                    Debug.LogError($"ChatPanelController: Das zugewiesene chatSequenceObject '{chatSequenceObject.name}' hat keinen ChatSequenceController!", this);
                }
                else
                {
                    // Configure child-switching if enabled
                    if (enableChildSwitching && panelRootForChildSwitching != null)
                    {
                        Debug.Log($"ChatPanelController.Awake: Configuring child switching. panelRootForChildSwitching='{GetSafeName(panelRootForChildSwitching)}'");
                        // Overwrites whatever panel root the sequence controller had.
                        _chatSequenceController.assignedPanelRoot = panelRootForChildSwitching;
                        _chatSequenceController.controlPanelChildViews = true;
                    }
                    else
                    {
                        Debug.Log($"ChatPanelController.Awake: Child switching not enabled or no panelRootForChildSwitching assigned. enableChildSwitching={enableChildSwitching} panelRootForChildSwitching={GetSafeName(panelRootForChildSwitching)}");
                    }

                    // Abonniere das Event, um auf die Vollendung der Sequenz zu reagieren
                    _chatSequenceController.onSequenceCompleted.AddListener(OnChatSequenceCompleted);
                }
            }
        }

        /// <summary>
        /// Listeners are added here and removed in OnDestroy. The close-button pair uses the same
        /// enablePanelSwitching test, which has to give the same result at both times.
        /// </summary>
        private void Start()
        {
            // Sicherstellen dass der Button zugewiesen ist
            if (chatButton != null)
            {
                chatButton.onClick.AddListener(OnChatButtonClicked);
            }
            else
            {
                Debug.LogError("ChatPanelController: Kein Button zugewiesen!", this);
            }

            // Close button setup (only if panel switching is enabled)
            if (enablePanelSwitching && closeChatButton != null)
            {
                closeChatButton.onClick.AddListener(OnCloseChatButtonClicked);
            }

            // Deaktiviere das Chat-System am Anfang
            if (chatSequenceObject != null)
            {
                // The chat starts hidden. If its object was active until now, its own Awake and
                // OnEnable have already run.
                chatSequenceObject.SetActive(false);
            }

            // Initialize panel states if panel switching is enabled
            if (enablePanelSwitching)
            {
                // Shows the original panel and hides the managed objects, so the panel starts in
                // the closed state.
                InitializePanelsForSwitching();
            }
        }

        private void OnDestroy()
        {
            // Button-Listener entfernen
            if (chatButton != null)
            {
                chatButton.onClick.RemoveListener(OnChatButtonClicked);
            }

            // Close button listener entfernen
            if (enablePanelSwitching && closeChatButton != null)
            {
                closeChatButton.onClick.RemoveListener(OnCloseChatButtonClicked);
            }

            // ChatSequenceController Event-Listener entfernen
            if (_chatSequenceController != null)
            {
                _chatSequenceController.onSequenceCompleted.RemoveListener(OnChatSequenceCompleted);
            }
        }

        private void InitializePanelsForSwitching()
        {
            if (!enablePanelSwitching) return;

            // Ursprüngliches Panel standardmäßig sichtbar machen
            if (originalPanel != null)
            {
                originalPanel.SetActive(true);
            }

            // Panels am Start ausblenden
            SetObjectsInListActive(false);
            _chatIsOpen = false;
        }

        /// <summary>
        /// Wird aufgerufen, wenn die gesamte Chat-Sequenz abgeschlossen ist.
        /// </summary>
        private void OnChatSequenceCompleted()
        {
            Debug.Log("ChatPanelController: Chat-Sequenz beendet. Child-Switching und Auto-Hide werden verarbeitet.");

            // Kein Panel-Switching mehr - nur Child-Switching wird vom ChatSequenceController gehandhabt

            // Wenn automatisches Ausblenden aktiviert ist, starten wir einen Coroutine
            if (autoHideChatAfterSequence)
            {
                // The delay counts from completion, not from opening.
                _autoHideRoutine = StartCoroutine(AutoHideChatCoroutine());
            }
        }

        /// <summary>
        /// Setzt alle Objekte in der objectsToActivateOnChatOpen-Liste aktiv/inaktiv.
        /// </summary>
        private void SetObjectsInListActive(bool active)
        {
            // A null list and null entries are skipped.
            if (objectsToActivateOnChatOpen != null)
            {
                foreach (GameObject obj in objectsToActivateOnChatOpen)
                {
                    if (obj != null)
                    {
                        obj.SetActive(active);
                    }
                }
            }
        }

        /// <summary>
        /// Wird aufgerufen, wenn der Start-Button gedrückt wird.
        /// </summary>
        private void OnChatButtonClicked()
        {
            StartChatSequence();
        }

        /// <summary>
        /// Wird aufgerufen, wenn der Schließ-Button im Agent Chat Panel gedrückt wird.
        /// </summary>
        private void OnCloseChatButtonClicked()
        {
            CloseChatSequence();
        }

        /// <summary>
        /// Startet die Chat-Sequenz.
        /// </summary>
        public void StartChatSequence()
        {
            // With panel switching, a second start while open is refused. Without it, a start can
            // repeat and only reactivates the already active object, which triggers no new
            // OnEnable.
            Debug.Log("ChatPanelController.StartChatSequence: Starting chat sequence");

            // Überprüfe grundlegende Voraussetzungen
            if (chatSequenceObject == null)
            {
                Debug.LogError("ChatPanelController: Kein chatSequenceObject zugewiesen!", this);
                return;
            }

            if (_chatSequenceController == null)
            {
                Debug.LogError("ChatPanelController: ChatSequenceController nicht gefunden!", this);
                return;
            }

            // Panel-Switching Logik (falls aktiviert)
            if (enablePanelSwitching)
            {
                if (_chatIsOpen)
                {
                    Debug.LogWarning("ChatPanelController: Chat ist bereits geöffnet!");
                    return;
                }

                // Ursprüngliches Panel deaktivieren
                if (originalPanel != null)
                {
                    originalPanel.SetActive(false);
                }

                // Managed Objects aktivieren
                SetObjectsInListActive(true);
                _chatIsOpen = true;
            }

            // Ein noch wartendes Auto-Hide gehört zum vorigen Öffnen
            if (_autoHideRoutine != null)
            {
                StopCoroutine(_autoHideRoutine);
            }

            // Aktiviere das Chat-System
            chatSequenceObject.SetActive(true);

            // Set global flag: ANY chat is now active
            IsAnyChatActive = true;

            // Deaktiviere den Button, wenn gewünscht
            if (disableButtonAfterStart && chatButton != null)
            {
                // Keeps the button from starting the chat again; CloseChatSequence and ResetChat
                // set it back.
                chatButton.interactable = false;
            }

            Debug.Log("Chat-Sequenz gestartet!");
        }

        /// <summary>
        /// Beendet die Chat-Sequenz.
        /// </summary>
        public void CloseChatSequence()
        {
            // With panel switching, closing an already closed chat returns at once and leaves the
            // button and flags untouched. Without it, every call runs through.
            Debug.Log("ChatPanelController.CloseChatSequence: Starting to close chat sequence");

            // Panel-Switching Logik (falls aktiviert)
            if (enablePanelSwitching && !_chatIsOpen)
            {
                Debug.LogWarning("ChatPanelController: Chat ist bereits geschlossen!");
                return;
            }

            // Deaktiviere das Chat-System
            if (chatSequenceObject != null)
            {
                chatSequenceObject.SetActive(false);
            }

            // Clear the global "any chat active" flag when the chat sequence is closed, unless another chat is still open.
            IsAnyChatActive = System.Array.Exists(FindObjectsOfType<ChatPanelController>(), c => c.chatSequenceObject != null && c.chatSequenceObject.activeSelf);

            // Panel-Switching: zurück zum ursprünglichen Panel
            if (enablePanelSwitching)
            {
                // Managed Objects deaktivieren
                SetObjectsInListActive(false);

                // Ursprüngliches Panel wieder aktivieren
                if (originalPanel != null)
                {
                    originalPanel.SetActive(true);
                }

                _chatIsOpen = false;
            }

            // Child-Switching: Reset panel to default child when chat closes (if enabled and not using panel switching)
            // Note: Panel switching handles its own child switching via the ChatSequenceController
            if (enableChildSwitching && panelRootForChildSwitching != null && !enablePanelSwitching)
            {
                Debug.Log($"ChatPanelController.CloseChatSequence: Resetting panel '{panelRootForChildSwitching.name}' to default child");
                PanelBinder.ResetPanelToDefault(panelRootForChildSwitching);
            }

            // Button wieder aktivieren, falls er deaktiviert wurde
            if (chatButton != null)
            {
                // Turned back on unconditionally, even when disableButtonAfterStart left it
                // enabled.
                chatButton.interactable = true;
            }

            Debug.Log("Chat-Sequenz geschlossen!");
        }

        /// <summary>
        /// Versucht die Chat-Sequenz zu stoppen (falls sie läuft).
        /// </summary>
        public void StopChatSequence()
        {
            CloseChatSequence();
        }

        /// <summary>
        /// Öffentliche Methode zum Zurücksetzen des Chats (für andere Scripts).
        /// </summary>
        public void ResetChat()
        {
            // Runs whether the chat is open or not, and resets the child view even with panel
            // switching, unlike CloseChatSequence.
            Debug.Log("=== ChatPanelController.ResetChat: STARTING RESET - Resetting chat and panel states ===");

            // Stop any running chat sequence and hide all messages + reset panel
            if (_chatSequenceController != null)
            {
                Debug.Log("ChatPanelController.ResetChat: Calling _chatSequenceController.ResetAll()");
                _chatSequenceController.ResetAll();
            }
            else
            {
                Debug.LogWarning("ChatPanelController.ResetChat: _chatSequenceController is null!");
            }

            // Hide the chat system
            if (chatSequenceObject != null)
            {
                Debug.Log("ChatPanelController.ResetChat: Deactivating chatSequenceObject");
                chatSequenceObject.SetActive(false);
            }

            // Set global flag: No chat is active
            IsAnyChatActive = false;
            Debug.Log($"ChatPanelController.ResetChat: Set IsAnyChatActive = false");

            // Reset panel switching states (if enabled)
            if (enablePanelSwitching)
            {
                Debug.Log("ChatPanelController.ResetChat: Panel-Switching is enabled, resetting panel states");
                SetObjectsInListActive(false);

                // Show the original panel
                if (originalPanel != null)
                {
                    originalPanel.SetActive(true);
                    Debug.Log($"ChatPanelController.ResetChat: Reactivated originalPanel '{originalPanel.name}'");
                }

                _chatIsOpen = false;
            }

            // Reset the panel to its default child (if child switching is enabled)
            if (enableChildSwitching && panelRootForChildSwitching != null)
            {
                Debug.Log($"ChatPanelController.ResetChat: Child-Switching enabled, resetting panel '{panelRootForChildSwitching.name}' to default child");
                PanelBinder.ResetPanelToDefault(panelRootForChildSwitching);
            }

            // Reactivate the chat button
            if (chatButton != null)
            {
                chatButton.interactable = true;
                Debug.Log("ChatPanelController.ResetChat: Reactivated chat button");
            }

            Debug.Log("=== ChatPanelController.ResetChat: RESET COMPLETED ===");
        }

        /// <summary>
        /// Coroutine zum automatischen Ausblenden des Chats.
        /// </summary>
        private IEnumerator AutoHideChatCoroutine()
        {
            // WaitForSeconds uses scaled time, so a time scale of 0 holds the hide back.
            yield return new WaitForSeconds(autoHideDelay);
            CloseChatSequence();
        }

        // Methoden für direkten Button-Zugriff (öffentlich)
        public void OnStartChatButtonPressed()
        {
            StartChatSequence();
        }

        public void OnStopChatButtonPressed()
        {
            StopChatSequence();
        }

        public void OnCloseChatButtonPressed()
        {
            CloseChatSequence();
        }

        public void OnResetChatButtonPressed()
        {
            Debug.Log("=== RESET BUTTON PRESSED! OnResetChatButtonPressed() called ===");
            ResetChat();
        }

        // Test method to verify button connection
        public void TestResetButtonConnection()
        {
            Debug.Log("=== TEST RESET BUTTON CONNECTION - BUTTON IS WORKING! ===");
            Debug.Log("=== TEST RESET BUTTON CONNECTION - BUTTON IS WORKING! ===");
            Debug.Log("=== TEST RESET BUTTON CONNECTION - BUTTON IS WORKING! ===");
            ResetAllChatAndPanelStates();
        }

        // Helper method to reset ALL chat and panel states
        public void ResetAllChatAndPanelStates()
        {
            // With panel switching and the chat already closed, the close below only logs a
            // warning; ResetChat still does the full reset.
            Debug.Log("=== ChatPanelController.ResetAllChatAndPanelStates: PERFORMING COMPLETE RESET ===");

            // Close the chat first
            CloseChatSequence();

            // Reset the chat using our existing method
            ResetChat();

            Debug.Log("=== ChatPanelController.ResetAllChatAndPanelStates: COMPLETE RESET FINISHED ===");
        }

        // Optionally offer a separate method that only resets panels without touching other chat states
        // Useful when you want to reset panel switching without stopping any running chat
        public void ResetOnlyPanelStates()
        {
            Debug.Log("=== ChatPanelController.ResetOnlyPanelStates: RESETTING ONLY PANEL STATES ===");

            if (enableChildSwitching && panelRootForChildSwitching != null)
            {
                Debug.Log($"ChatPanelController.ResetOnlyPanelStates: Resetting panel '{panelRootForChildSwitching.name}' to default child");
                PanelBinder.ResetPanelToDefault(panelRootForChildSwitching);
            }
            else
            {
                Debug.LogWarning("ChatPanelController.ResetOnlyPanelStates: Child-Switching not enabled or panelRootForChildSwitching not set");
            }

            Debug.Log("=== ChatPanelController.ResetOnlyPanelStates: PANEL RESET COMPLETED ===");
        }

        // Public method to check if chat is open (for other scripts)
        public bool IsChatOpen()
        {
            return _chatIsOpen;
        }

        // Method to trigger the ChatSequenceController's reset button (useful for testing)
        public void TriggerResetButton()
        {
            // Invoking onClick directly runs its listeners even when the button is not
            // interactable. Without a reset button, this falls back to the full reset.
            if (_chatSequenceController != null && _chatSequenceController.resetToDefaultButton != null)
            {
                Debug.Log("ChatPanelController.TriggerResetButton: Triggering reset button on ChatSequenceController");
                _chatSequenceController.resetToDefaultButton.onClick.Invoke();
            }
            else
            {
                Debug.LogWarning("ChatPanelController.TriggerResetButton: No resetToDefaultButton found on ChatSequenceController");
                ResetAllChatAndPanelStates();
            }
        }

        // Helper method to safely get a GameObject name for logging
        private string GetSafeName(GameObject obj)
        {
            // Unity's equality also reports destroyed objects as null, so they log as "<null>"
            // too.
            if (obj == null) return "<null>";
            try
            {
                return obj.name;
            }
            catch (System.Exception)
            {
                return "<destroyed>";
            }
        }
    }
}
