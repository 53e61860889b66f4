/*
 * Switches a UI panel between a chat view and an info view for one of several configured panel and
 * chat pairs, using one shared set of info, close and back buttons. ShowInfo picks the pair
 * through GetActiveMapping, while ShowInfoForPanel takes it by panel root. Either one then
 * optionally stops that pair's chat sequence, hides the chat object, reveals the info roots and
 * swaps the buttons. BackToChat reverses this for the same remembered pair, restarting the
 * sequence only if it was running when the info view opened. The remembered pair, the was-running
 * flag and IsInfoOpen are the state these calls share, so BackToChat does nothing unless a show
 * call succeeded first. Every show and hide goes through ToggleObject or ToggleList, which either
 * flip the GameObject's active flag or drive a CanvasGroup, depending on hideMode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DALDARIO.UI
{
    /// <summary>
    /// Steuert die Umschaltung zwischen Chat-Ansicht und Info-Ansicht in einem UI-Panel
    /// und verwaltet dabei die ChatSequenceController-Objekte.
    /// 
    /// Empfohlener Aufbau:
    /// 
    /// Panel
    /// ├─ ChatContent
    /// │   ├─ Choice1
    /// │   ├─ Choice2
    /// │   └─ Choice3
    /// ├─ InfoView (alle Texte/Bilder für die Info-Ansicht)
    /// │   ├─ Label_X
    /// │   ├─ Label_Y
    /// │   └─ Label_Z
    /// └─ Buttons
    ///     ├─ InfoButton
    ///     ├─ CloseButton
    ///     └─ BackButton
    /// 
    /// Optional:
    /// - CanvasGroup am ChatContent für einfaches Ein-/Ausblenden unter Erhalt des Zustands (Standard).
    ///   Alternativ kann das GameObject (SetActive(false)) umgeschaltet werden.
    ///
    /// Button-Zuordnung:
    /// - InfoButton:    zeigt InfoView, verbirgt ChatContent, versteckt InfoButton und CloseButton, zeigt BackButton.
    /// - BackButton:    zeigt ChatContent, verbirgt InfoView, versteckt BackButton, zeigt CloseButton und InfoButton.
    /// </summary>
    [AddComponentMenu("UI/Chat Info Panel Controller")]
    public class ChatInfoPanelController : MonoBehaviour
    {
        /// <summary>
        /// Chooses how ToggleObject and ToggleList hide things: CanvasGroup keeps objects active
        /// and only makes them transparent and non-interactive, SetActive deactivates them.
        /// </summary>
        public enum HideMode
        {
            /// <summary>
            /// Unity serializes enum fields by their integer value, so these explicit numbers keep
            /// saved inspector settings on the same mode even if the entries are reordered.
            /// </summary>
            CanvasGroup = 0,
            SetActive = 1
        }

        /// <summary>
        /// Serializable so Unity can edit and save a list of these in the inspector; each entry
        /// ties one panel root to its chat controller and to the objects forming its info view.
        /// </summary>
        [System.Serializable]
        public class PanelChatMapping
        {
            /// <summary>
            /// The panel root is only read: GetActiveMapping checks whether it is active and how
            /// transparent its CanvasGroup is, and GetMappingForPanel matches on it. Nothing here
            /// shows or hides it.
            /// </summary>
            [Header("Panel-Chat Zuordnung")]
            [Tooltip("Das Panel GameObject, das diesen Chat/Info enthält")]
            public GameObject panelRoot;
            
            /// <summary>
            /// The controller's own GameObject is what gets hidden for the info view and shown
            /// again for the chat view, so it should be the chat content container rather than the
            /// panel root.
            /// </summary>
            [Tooltip("Der ChatSequenceController für dieses Panel. Dessen GameObject wird als Chat-Content verwendet.")]
            public ChatSequenceController chatSequenceController;

            /// <summary>
            /// Starts as an empty list so a new entry never carries null; ToggleList still
            /// tolerates a null list and skips null elements.
            /// </summary>
            [Header("Content Bereiche")]
            [Tooltip("Alle GameObjects, die die Info-Ansicht darstellen und beim Öffnen der Info-Ansicht angezeigt werden sollen.")]
            public List<GameObject> infoContentRoots = new List<GameObject>();
        }

        /// <summary>
        /// Order matters: GetActiveMapping and GetMappingForPanel return the first entry that
        /// matches, so when several panels qualify at once the earlier entry wins.
        /// </summary>
        [Header("Panel-Chat Zuordnungen")]
        [Tooltip("Alle Panel-Chat-Kombinationen, die verwaltet werden sollen")]
        [SerializeField] private List<PanelChatMapping> panelMappings = new List<PanelChatMapping>();

        /// <summary>
        /// These buttons are shared by every entry; ToggleButtons shows or hides the same three
        /// objects whichever pair is active.
        /// </summary>
        [Header("Globale Buttons (für alle Panels gleich)")]
        [SerializeField] private Button infoButton;
        /// <summary>
        /// The close button is only shown and hidden by this component; no click listener is
        /// attached to it here.
        /// </summary>
        [SerializeField] private Button closeButton;
        [SerializeField] private Button backButton;

        [Header("Anzeige-Modus")]
        [Tooltip("Wie die Sichtbarkeit geschaltet wird. CanvasGroup empfiehlt sich, um den Chat-Zustand nicht zu verlieren.")]
        [SerializeField] private HideMode hideMode = HideMode.CanvasGroup;
        /// <summary>
        /// Only read in CanvasGroup mode; when false, an object without a CanvasGroup falls back to
        /// SetActive instead.
        /// </summary>
        [Tooltip("Falls CanvasGroup genutzt wird: fehlende CanvasGroups automatisch hinzufügen.")]
        [SerializeField] private bool addCanvasGroupIfMissing = true;

        /// <summary>
        /// When false, neither show method records or stops the chat, and BackToChat never restarts
        /// it.
        /// </summary>
        [Header("Chat-Steuerung")]
        [Tooltip("Soll der Chat automatisch pausiert werden, wenn das Info-Panel geöffnet wird?")]
        [SerializeField] private bool pauseChatOnInfoOpen = true;

        /// <summary>
        /// Also resets the shared state, so the first click on the info button starts from a closed
        /// info view.
        /// </summary>
        [Header("Initialisierung")]
        [Tooltip("Falls aktiv, wird beim Start sicher der Chat-Modus hergestellt (Info verborgen, Chat sichtbar, X an, Zurück aus).")]
        [SerializeField] private bool initializeOnStart = true;

        // Aktueller aktiver Panel-Chat
        private PanelChatMapping currentActiveMapping;
        
        // Tracking des Chat-Zustands vor Info-Öffnung
        private bool wasChatRunningBeforeInfo = false;

        /// <summary>
        /// True between a successful ShowInfo or ShowInfoForPanel and the next BackToChat or
        /// SetChatModeForAll. Both show methods return early while it is set, so a second show call
        /// cannot overwrite the remembered pair or the was-running flag.
        /// </summary>
        public bool IsInfoOpen { get; private set; }

        private void Awake()
        {
            // Listeners added to the info button elsewhere are kept, so ShowInfo runs alongside
            // them.
            if (infoButton != null) infoButton.onClick.AddListener(ShowInfo);
            if (backButton != null)
            {
                // Clearing first drops any listeners wired in the inspector or by other scripts,
                // leaving BackToChat as the back button's only handler; OnDestroy later removes
                // only BackToChat.
                backButton.onClick.RemoveAllListeners();
                backButton.onClick.AddListener(BackToChat);
            }
        }

        private void Start()
        {
            // Start runs after Awake, so the listeners are in place before chat mode is forced.
            // With an empty mapping list the buttons stay as authored, because ToggleButtons is
            // only reached through SetChatMode.
            if (initializeOnStart)
            {
                SetChatModeForAll();
            }
        }

        private void OnDestroy()
        {
            // Removing the handlers keeps buttons that outlive this component from calling into
            // it.
            if (infoButton != null) infoButton.onClick.RemoveListener(ShowInfo);
            if (backButton != null) backButton.onClick.RemoveListener(BackToChat);
        }

        #region Public API (zur Steuerung/Wiederverwendung)

        /// <summary>
        /// Findet das aktuell aktive Panel-Chat-Mapping basierend auf dem Panel, das gerade sichtbar ist.
        /// </summary>
        private PanelChatMapping GetActiveMapping()
        {
            // Three passes over panelMappings with loosening conditions, each returning the first
            // match in list order. Pass one needs an active panel whose chat IsRunning and skips
            // any visibility check; pass two needs an active chat GameObject; pass three needs
            // only an active panel. In CanvasGroup mode, passes two and three also require the
            // panel root's own CanvasGroup to be missing or to have alpha above zero.
            Debug.Log("=== ChatInfoPanelController.GetActiveMapping: START ===");
            Debug.Log($"ChatInfoPanelController.GetActiveMapping: Anzahl panelMappings: {panelMappings?.Count ?? 0}");
            Debug.Log($"ChatInfoPanelController.GetActiveMapping: HideMode: {hideMode}");
            
            // ERSTE PRIORITÄT: Finde ein Panel mit einem laufenden ChatSequenceController
            foreach (var mapping in panelMappings)
            {
                // SEHR STRIKTE PRÜFUNG: Panel muss aktiv UND ChatSequenceController muss laufen
                if (mapping.panelRoot != null && 
                    mapping.panelRoot.activeInHierarchy && 
                    mapping.chatSequenceController != null && 
                    mapping.chatSequenceController.IsRunning)
                {
                    Debug.Log($"ChatInfoPanelController.GetActiveMapping: Panel '{mapping.panelRoot.name}' hat laufenden Chat - HÖCHSTE PRIORITÄT");
                    return mapping;
                }
            }
            
            // ZWEITE PRIORITÄT: Finde ein Panel mit aktivem ChatSequenceController (auch wenn nicht läuft)
            foreach (var mapping in panelMappings)
            {
                // In CanvasGroup mode a hidden chat object stays active with alpha zero, so this
                // test still matches a chat hidden by ShowInfo; only SetActive mode makes it fail.
                if (mapping.panelRoot != null && 
                    mapping.panelRoot.activeInHierarchy && 
                    mapping.chatSequenceController != null && 
                    mapping.chatSequenceController.gameObject.activeInHierarchy)
                {
                    Debug.Log($"ChatInfoPanelController.GetActiveMapping: Panel '{mapping.panelRoot.name}' hat aktiven Chat-Controller - ZWEITE PRIORITÄT");
                    
                    // Sichtbarkeit des Panels prüfen
                    if (hideMode == HideMode.CanvasGroup)
                    {
                        // The group checked is the one on the panel root, not on the chat object;
                        // ToggleObject and ToggleList put their groups on the chat object, info
                        // roots and buttons instead.
                        var cg = mapping.panelRoot.GetComponent<CanvasGroup>();
                        // Example: entry A is active with a stopped chat and root alpha 0, entry B
                        // is active with no CanvasGroup on its root. Pass one finds nothing, A is
                        // skipped here and B is returned.
                        if (cg != null && cg.alpha > 0)
                        {
                            Debug.Log($"ChatInfoPanelController.GetActiveMapping: Panel '{mapping.panelRoot.name}' hat sichtbare CanvasGroup (alpha: {cg.alpha}) - AUSGEWÄHLT");
                            return mapping;
                        }
                        else if (cg == null)
                        {
                            Debug.Log($"ChatInfoPanelController.GetActiveMapping: Panel '{mapping.panelRoot.name}' hat keine CanvasGroup - AUSGEWÄHLT");
                            return mapping;
                        }
                        else
                        {
                            Debug.Log($"ChatInfoPanelController.GetActiveMapping: Panel '{mapping.panelRoot.name}' hat unsichtbare CanvasGroup (alpha: {cg.alpha}) - ÜBERSPRUNGEN");
                        }
                    }
                    else // HideMode.SetActive
                    {
                        // SetActive mode has no alpha to inspect; activeInHierarchy already showed
                        // the panel is on screen.
                        Debug.Log($"ChatInfoPanelController.GetActiveMapping: SetActive Modus - Panel '{mapping.panelRoot.name}' - AUSGEWÄHLT");
                        return mapping;
                    }
                }
            }
            
            // DRITTE PRIORITÄT: Finde ein Panel, das überhaupt aktiv ist (Fallback)
            foreach (var mapping in panelMappings)
            {
                // Fallback for entries whose chat controller is unassigned or whose chat object is
                // inactive, so the info view can still open with only the info roots and buttons
                // switched.
                if (mapping.panelRoot != null && mapping.panelRoot.activeInHierarchy)
                {
                    Debug.Log($"ChatInfoPanelController.GetActiveMapping: Panel '{mapping.panelRoot.name}' ist aktiv - FALLBACK PRIORITÄT");
                    
                    if (hideMode == HideMode.CanvasGroup)
                    {
                        var cg = mapping.panelRoot.GetComponent<CanvasGroup>();
                        if (cg != null && cg.alpha > 0)
                        {
                            Debug.Log($"ChatInfoPanelController.GetActiveMapping: Panel '{mapping.panelRoot.name}' hat sichtbare CanvasGroup (alpha: {cg.alpha}) - AUSGEWÄHLT");
                            return mapping;
                        }
                        else if (cg == null)
                        {
                            Debug.Log($"ChatInfoPanelController.GetActiveMapping: Panel '{mapping.panelRoot.name}' hat keine CanvasGroup - AUSGEWÄHLT");
                            return mapping;
                        }
                        else
                        {
                            Debug.Log($"ChatInfoPanelController.GetActiveMapping: Panel '{mapping.panelRoot.name}' hat unsichtbare CanvasGroup (alpha: {cg.alpha}) - ÜBERSPRUNGEN");
                        }
                    }
                    else // HideMode.SetActive
                    {
                        Debug.Log($"ChatInfoPanelController.GetActiveMapping: SetActive Modus - Panel '{mapping.panelRoot.name}' - AUSGEWÄHLT");
                        return mapping;
                    }
                }
                else
                {
                    Debug.Log($"ChatInfoPanelController.GetActiveMapping: Panel '{mapping.panelRoot?.name ?? "NULL"}' ist NICHT aktiv - ÜBERSPRUNGEN");
                }
            }
            
            Debug.Log("ChatInfoPanelController.GetActiveMapping: KEIN aktives Panel gefunden");
            // Null when no entry has a shown, active panel root, including an empty list; every
            // caller then leaves the screen unchanged.
            return null;
        }

        /// <summary>
        /// Zeigt die Info-Ansicht an (verbirgt Chat-Content, zeigt Info-Content).
        /// </summary>
        public void ShowInfo()
        {
            Debug.Log("=== ChatInfoPanelController.ShowInfo: START ===");
            
            // Without this guard a second call would record the already stopped chat as not
            // running, and BackToChat would then never restart it.
            if (IsInfoOpen) 
            {
                Debug.Log("ChatInfoPanelController.ShowInfo: Info ist bereits geöffnet - Abbruch");
                return;
            }

            // Aktives Panel-Chat-Mapping finden
            currentActiveMapping = GetActiveMapping();
            // The guard above left IsInfoOpen false, so after a failed lookup BackToChat still
            // returns immediately.
            if (currentActiveMapping == null)
            {
                Debug.LogWarning("ChatInfoPanelController: Kein aktives Panel gefunden. Info kann nicht angezeigt werden.", this);
                return;
            }

            Debug.Log($"ChatInfoPanelController.ShowInfo: Aktives Panel gefunden: {currentActiveMapping.panelRoot?.name}");
            Debug.Log($"ChatInfoPanelController.ShowInfo: ChatSequenceController vorhanden: {currentActiveMapping.chatSequenceController != null}");
            Debug.Log($"ChatInfoPanelController.ShowInfo: Info-Content-Roots Anzahl: {currentActiveMapping.infoContentRoots?.Count ?? 0}");

            // Chat pausieren falls konfiguriert
            if (pauseChatOnInfoOpen && currentActiveMapping.chatSequenceController != null)
            {
                // IsRunning is read before StopSequence so the flag holds the state from before
                // the pause; BackToChat restarts the chat only when it is true. If pausing is off
                // or the pair has no controller, the flag keeps its previous value.
                wasChatRunningBeforeInfo = currentActiveMapping.chatSequenceController.IsRunning;
                Debug.Log($"ChatInfoPanelController.ShowInfo: Chat läuft vor Info-Öffnung: {wasChatRunningBeforeInfo}");
                if (wasChatRunningBeforeInfo)
                {
                    currentActiveMapping.chatSequenceController.StopSequence();
                    Debug.Log("Chat pausiert für Info-Panel");
                }
            }
            
            // KRITISCH: ChatSequenceController GameObject explizit verbergen
            if (currentActiveMapping.chatSequenceController != null)
            {
                Debug.Log($"ChatInfoPanelController.ShowInfo: Verstecke Chat-GameObject: {currentActiveMapping.chatSequenceController.gameObject.name}");
                // In CanvasGroup mode the chat object stays active and only turns invisible and
                // click-through; in SetActive mode it is deactivated.
                ToggleObject(currentActiveMapping.chatSequenceController.gameObject, false);
            }
            else
            {
                Debug.LogWarning("ChatInfoPanelController.ShowInfo: Kein ChatSequenceController im aktiven Mapping gefunden!");
            }
            
            Debug.Log("ChatInfoPanelController.ShowInfo: Zeige Info-Content-Roots an");
            // Info roots are revealed only after the chat object is hidden, so both views are
            // never interactive together once this method finishes.
            ToggleList(currentActiveMapping.infoContentRoots, true);

            Debug.Log("ChatInfoPanelController.ShowInfo: Schalte Buttons um (Close: false, Back: true, Info: false)");
            // Only the back button remains, so the user's single way out is BackToChat.
            ToggleButtons(showClose: false, showBack: true, showInfo: false);

            // Set last, so a call that returned early never marks the info view as open.
            IsInfoOpen = true;
            Debug.Log("=== ChatInfoPanelController.ShowInfo: ENDE ===");
        }

        /// <summary>
        /// Verlässt die Info-Ansicht und kehrt zum Chat zurück (zeigt Chat-Content).
        /// </summary>
        public void BackToChat()
        {
            // Needs a prior successful show call; also does nothing if SetChatModeForAll reset the
            // state in between.
            if (!IsInfoOpen || currentActiveMapping == null) return;

            // Chat fortsetzen falls er vorher gelaufen ist
            if (pauseChatOnInfoOpen && currentActiveMapping.chatSequenceController != null && wasChatRunningBeforeInfo)
            {
                // A chat that was already stopped when the info view opened stays stopped.
                currentActiveMapping.chatSequenceController.StartSequence();
                Debug.Log("Chat fortgesetzt nach Info-Panel");
            }

            // SetChatMode clears IsInfoOpen and the flag; currentActiveMapping stays set until the
            // next show call or SetChatModeForAll.
            SetChatMode(currentActiveMapping);
        }

        /// <summary>
        /// Legt im Panel explizit den Chat-Modus fest (Info verborgen, Chat sichtbar, X an, Zurück aus).
        /// </summary>
        public void SetChatModeForAll()
        {
            // Each entry gets chat mode; the shared buttons are set to the same state once per
            // entry.
            foreach (var mapping in panelMappings)
            {
                SetChatMode(mapping);
            }
            IsInfoOpen = false;
            // Clearing the remembered pair means a BackToChat arriving now returns without acting.
            currentActiveMapping = null;
            wasChatRunningBeforeInfo = false;
        }
        
        /// <summary>
        /// Legt im spezifischen Panel explizit den Chat-Modus fest.
        /// </summary>
        private void SetChatMode(PanelChatMapping mapping)
        {
            // Skips a null argument before any fields are read.
            if (mapping == null) return;
            
            // Info roots are hidden before the chat object is shown; the panel root itself is left
            // as it is.
            ToggleList(mapping.infoContentRoots, false);
            
            // WICHTIG: ChatSequenceController GameObject explizit anzeigen
            if (mapping.chatSequenceController != null)
            {
                ToggleObject(mapping.chatSequenceController.gameObject, true);
            }
            
            // Restores the close and info buttons and hides back, the reverse of the show methods.
            ToggleButtons(showClose: true, showBack: false, showInfo: true);
            IsInfoOpen = false;
            wasChatRunningBeforeInfo = false;
        }

        #endregion

        #region Helpers

        private void ToggleList(List<GameObject> roots, bool show)
        {
            // A null list is logged and ignored rather than treated as an error.
            if (roots == null) 
            {
                Debug.Log("ChatInfoPanelController.ToggleList: Liste ist NULL");
                return;
            }
            
            Debug.Log($"ChatInfoPanelController.ToggleList: Anzahl Objekte: {roots.Count}, show: {show}");
            
            // Indexed loop over the live list, so each element is read in place; null slots are
            // skipped one by one.
            for (int i = 0; i < roots.Count; i++)
            {
                var go = roots[i];
                if (go == null) 
                {
                    Debug.Log($"ChatInfoPanelController.ToggleList: Index {i} ist NULL - übersprungen");
                    continue;
                }
                
                Debug.Log($"ChatInfoPanelController.ToggleList: Verarbeite '{go.name}' (Index {i})");
                
                // SetActive mode ignores CanvasGroups entirely, even ones already on the object.
                if (hideMode == HideMode.SetActive)
                {
                    // Diese GameObjekte sollen komplett verborgen werden. Für die Info-Ansicht wird active = true,
                    // für die Chat-Ansicht active = false.
                    if (go.activeSelf != show)
                    {
                        // The activeSelf comparison only skips a redundant call and picks the log
                        // message.
                        go.SetActive(show);
                        Debug.Log($"ChatInfoPanelController.ToggleList: SetActive({show}) auf '{go.name}'");
                    }
                    else
                    {
                        Debug.Log($"ChatInfoPanelController.ToggleList: '{go.name}' ist bereits {(show ? "aktiv" : "inaktiv")}");
                    }
                    continue;
                }
                
                // CanvasGroup-Modus
                var cg = go.GetComponent<CanvasGroup>();
                // A group is added the first time an object is toggled in CanvasGroup mode and
                // reused on later calls.
                if (cg == null && addCanvasGroupIfMissing)
                {
                    cg = go.AddComponent<CanvasGroup>();
                    Debug.Log($"ChatInfoPanelController.ToggleList: CanvasGroup zu '{go.name}' hinzugefügt");
                }

                if (cg != null)
                {
                    // Alpha 0 with interactable and blocksRaycasts false makes the object
                    // invisible and click-through while it stays active. An object that is
                    // inactive in the scene is not activated here, so info roots must already be
                    // active for this mode to reveal them.
                    cg.alpha = show ? 1f : 0f;
                    cg.interactable = show;
                    cg.blocksRaycasts = show;
                    Debug.Log($"ChatInfoPanelController.ToggleList: CanvasGroup von '{go.name}' auf alpha={cg.alpha}, interactable={cg.interactable} gesetzt");
                }
                else
                {
                    // Fallback: GameObjekt fallweise verbergen
                    if (go.activeSelf != show)
                    {
                        // Reached only when no group exists and adding one is turned off.
                        go.SetActive(show);
                        Debug.Log($"ChatInfoPanelController.ToggleList: Fallback SetActive({show}) auf '{go.name}'");
                    }
                }
            }
        }

        private void ToggleObject(GameObject go, bool show)
        {
            // Unassigned buttons reach here as null through ToggleButtons and are skipped.
            if (go == null) 
            {
                Debug.Log("ChatInfoPanelController.ToggleObject: GameObject ist NULL");
                return;
            }
            
            Debug.Log($"ChatInfoPanelController.ToggleObject: Verarbeite '{go.name}', show: {show}");
            
            // Same rule as in ToggleList, applied to one object.
            if (hideMode == HideMode.SetActive)
            {
                if (go.activeSelf != show)
                {
                    go.SetActive(show);
                    Debug.Log($"ChatInfoPanelController.ToggleObject: SetActive({show}) auf '{go.name}'");
                }
                else
                {
                    Debug.Log($"ChatInfoPanelController.ToggleObject: '{go.name}' ist bereits {(show ? "aktiv" : "inaktiv")}");
                }
                return;
            }

            // Buttons toggled in CanvasGroup mode also receive a group here, so a hidden button
            // stays active but cannot be clicked.
            var cg = go.GetComponent<CanvasGroup>();
            if (cg == null && addCanvasGroupIfMissing)
            {
                cg = go.AddComponent<CanvasGroup>();
                Debug.Log($"ChatInfoPanelController.ToggleObject: CanvasGroup zu '{go.name}' hinzugefügt");
            }

            if (cg != null)
            {
                // The same alpha, interactable and raycast triple as ToggleList, so single objects
                // and lists hide alike.
                cg.alpha = show ? 1f : 0f;
                cg.interactable = show;
                cg.blocksRaycasts = show;
                Debug.Log($"ChatInfoPanelController.ToggleObject: CanvasGroup von '{go.name}' auf alpha={cg.alpha}, interactable={cg.interactable} gesetzt");
                return;
            }

            // Fallback über active
            if (go.activeSelf != show) 
            {
                go.SetActive(show);
                Debug.Log($"ChatInfoPanelController.ToggleObject: Fallback SetActive({show}) auf '{go.name}'");
            }
        }

        /// <summary>
        /// Each button is handled on its own, so one unassigned button does not stop the other two
        /// from switching.
        /// </summary>
        private void ToggleButtons(bool showClose, bool showBack, bool showInfo)
        {
            ToggleObject(closeButton?.gameObject, showClose);
            ToggleObject(backButton?.gameObject,  showBack);
            ToggleObject(infoButton?.gameObject,  showInfo);
        }

        #endregion

        #region Chat Control API

        /// <summary>
        /// Pausiert den aktuellen Chat manuell. Nützlich für externe Skripte.
        /// </summary>
        public void PauseChat()
        {
            // Pass one of GetActiveMapping prefers an active panel with a running chat. This does
            // not touch IsInfoOpen or the was-running flag, so BackToChat still decides from the
            // state recorded when the info view opened.
            var activeMapping = GetActiveMapping();
            if (activeMapping?.chatSequenceController != null && activeMapping.chatSequenceController.IsRunning)
            {
                activeMapping.chatSequenceController.StopSequence();
                Debug.Log("Chat manuell pausiert");
            }
        }

        /// <summary>
        /// Setzt den Chat manuell fort. Nützlich für externe Skripte.
        /// </summary>
        public void ResumeChat()
        {
            // StartSequence is called whether or not the chosen chat is running; with no chat
            // running, the pair comes from pass two or three of GetActiveMapping.
            var activeMapping = GetActiveMapping();
            if (activeMapping?.chatSequenceController != null)
            {
                activeMapping.chatSequenceController.StartSequence();
                Debug.Log("Chat manuell fortgesetzt");
            }
        }
        
        /// <summary>
        /// Pausiert den Chat für ein spezifisches Panel. Nützlich für externe Skripte.
        /// </summary>
        /// <param name="panelRoot">Das Panel, dessen Chat pausiert werden soll</param>
        public void PauseChatForPanel(GameObject panelRoot)
        {
            // The pair is found by exact panel root, regardless of whether the panel is active or
            // visible.
            var targetMapping = GetMappingForPanel(panelRoot);
            if (targetMapping?.chatSequenceController != null && targetMapping.chatSequenceController.IsRunning)
            {
                targetMapping.chatSequenceController.StopSequence();
                Debug.Log($"Chat für Panel {panelRoot.name} manuell pausiert");
            }
        }

        /// <summary>
        /// Setzt den Chat für ein spezifisches Panel fort. Nützlich für externe Skripte.
        /// </summary>
        /// <param name="panelRoot">Das Panel, dessen Chat fortgesetzt werden soll</param>
        public void ResumeChatForPanel(GameObject panelRoot)
        {
            // Like ResumeChat, this calls StartSequence without checking IsRunning.
            var targetMapping = GetMappingForPanel(panelRoot);
            if (targetMapping?.chatSequenceController != null)
            {
                targetMapping.chatSequenceController.StartSequence();
                Debug.Log($"Chat für Panel {panelRoot.name} manuell fortgesetzt");
            }
        }
        
        /// <summary>
        /// Zeigt die Info-Ansicht für ein spezifisches Panel an.
        /// </summary>
        /// <param name="panelRoot">Das Panel, für das die Info angezeigt werden soll</param>
        public void ShowInfoForPanel(GameObject panelRoot)
        {
            // Same steps as ShowInfo but with the pair named by the caller, so inactive or
            // invisible panels can be targeted. Unlike ShowInfo, the remembered pair is replaced
            // only once a match is found.
            Debug.Log($"=== ChatInfoPanelController.ShowInfoForPanel: START für Panel '{panelRoot?.name}' ===");
            
            if (IsInfoOpen) 
            {
                Debug.Log("ChatInfoPanelController.ShowInfoForPanel: Info ist bereits geöffnet - Abbruch");
                return;
            }

            var targetMapping = GetMappingForPanel(panelRoot);
            if (targetMapping == null)
            {
                Debug.LogWarning($"ChatInfoPanelController.ShowInfoForPanel: Kein Mapping für Panel '{panelRoot?.name}' gefunden.", this);
                return;
            }

            // BackToChat later acts on this pair, whichever panel is on screen by then.
            currentActiveMapping = targetMapping;
            Debug.Log($"ChatInfoPanelController.ShowInfoForPanel: Mapping für Panel '{panelRoot.name}' gefunden und gesetzt");

            // Chat pausieren falls konfiguriert
            if (pauseChatOnInfoOpen && currentActiveMapping.chatSequenceController != null)
            {
                wasChatRunningBeforeInfo = currentActiveMapping.chatSequenceController.IsRunning;
                Debug.Log($"ChatInfoPanelController.ShowInfoForPanel: Chat läuft vor Info-Öffnung: {wasChatRunningBeforeInfo}");
                if (wasChatRunningBeforeInfo)
                {
                    currentActiveMapping.chatSequenceController.StopSequence();
                    Debug.Log("Chat pausiert für Info-Panel");
                }
            }

            // KRITISCH: ChatSequenceController GameObject explizit verbergen
            if (currentActiveMapping.chatSequenceController != null)
            {
                Debug.Log($"ChatInfoPanelController.ShowInfoForPanel: Verstecke Chat-GameObject: {currentActiveMapping.chatSequenceController.gameObject.name}");
                // No warning when the controller is unassigned; only the info roots and buttons
                // switch then.
                ToggleObject(currentActiveMapping.chatSequenceController.gameObject, false);
            }
            
            Debug.Log("ChatInfoPanelController.ShowInfoForPanel: Zeige Info-Content-Roots an");
            ToggleList(currentActiveMapping.infoContentRoots, true);

            Debug.Log("ChatInfoPanelController.ShowInfoForPanel: Schalte Buttons um (Close: false, Back: true, Info: false)");
            ToggleButtons(showClose: false, showBack: true, showInfo: false);

            // Set last, as in ShowInfo, so early returns leave the state closed.
            IsInfoOpen = true;
            Debug.Log("=== ChatInfoPanelController.ShowInfoForPanel: ENDE ===");
        }
        
        /// <summary>
        /// Findet das Mapping für ein spezifisches Panel.
        /// </summary>
        private PanelChatMapping GetMappingForPanel(GameObject panelRoot)
        {
            // List.Find returns the first entry whose panelRoot equals the argument, or null when
            // none does; under Unity's equality a null argument matches an entry whose panel root
            // is unassigned.
            return panelMappings.Find(mapping => mapping.panelRoot == panelRoot);
        }

        #endregion
    }
}
