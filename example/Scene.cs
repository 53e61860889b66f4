using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DALDARIO.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Die Szene, wie der Editor sie hält: Objekte inaktiv angelegt, Komponenten hinzugefügt (der Editor ruft dabei
/// Reset), Inspector-Werte gesetzt, beim Laden OnValidate, dann aktiviert. Dazu die Eingabe, die sonst der
/// Unity-Player liefert (Klick, Tippen, Ziehen, Taste, Warten bei 60 Frames pro Sekunde).
/// </summary>
public class Scene
{
    public Camera cam;
    public OrbitCamera orbit;
    public DoorCameraViewController doorView;
    public FrameLimiter frameLimiter;
    public TopHalfCameraViewport viewport;
    public SlidingDoorController leftDoor, rightDoor;
    public HatchDoorController hatch;
    public GameObject flow, canvas, restorePanel, overlay;
    public PanelBinder panelBinder;
    public PanelBinder.Binding leftBinding, rightBinding, hatchBinding, flowBinding;
    public ChatPanelController chatPanel;
    public ChatSequenceController chatSequence;
    public ChatInfoPanelController chatInfo;
    public GameObject chatPanelRoot, chatIntro, infoView;
    public CableRope staticCable, physicsCable;
    public CableRopeRandomizeAndGround cableLife;
    public QuitGame quit;

    /// <summary>
    /// Only root objects go here; children become active through their root at the end of Load.
    /// </summary>
    readonly List<GameObject> roots = new List<GameObject>();
    /// <summary>
    /// Every object made by Make, in creation order; OnValidate is sent to each one at the end of
    /// Load.
    /// </summary>
    readonly List<GameObject> all = new List<GameObject>();

    /// <summary>
    /// Roots start inactive, and children always sit under an inactive root, so no Awake or
    /// OnEnable runs until Load activates the roots. Fields set after this call are therefore
    /// already in place when those run.
    /// </summary>
    GameObject Make(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent == null) { go.SetActive(false); roots.Add(go); }
        else go.transform.SetParent(parent, false);
        foreach (var t in components) go.AddComponent(t);
        go.SendMessage("Reset"); // der Editor ruft Reset beim Hinzufügen
        all.Add(go);
        return go;
    }

    // UI-Element mit Image, Rechteck in Pixeln relativ zur linken unteren Ecke des Parents
    GameObject UI(string name, Transform parent, float x, float y, float w, float h, params Type[] components)
    {
        // Image comes first: as a Graphic it requires a RectTransform, which replaces the
        // Transform and makes the cast below valid.
        var go = Make(name, parent, new[] { typeof(Image) }.Concat(components).ToArray());
        var rt = (RectTransform)go.transform;
        // With anchors and pivot all at the lower-left corner, anchoredPosition is the offset of
        // that corner and sizeDelta is the real size. RestorePanel at (40, 1720) with 1000 by 160
        // spans x 40 to 1040 and y 1720 to 1880.
        rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.zero;
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        return go;
    }

    GameObject Box(string name, Transform parent, Vector3 localPos, Vector3 size, params Type[] components)
    {
        // Every box gets a collider so the world raycast of ClickInteractor can hit it; the
        // collider stays centred on the local origin.
        var go = Make(name, parent, new[] { typeof(BoxCollider), typeof(InteractableClick) }.Concat(components).ToArray());
        go.transform.localPosition = localPos;
        go.GetComponent<BoxCollider>().size = size;
        return go;
    }

    // [SerializeField]-Felder setzt der Serializer auch, wenn sie privat sind; andere private Felder nicht
    public static void Set(object target, string field, object value)
    {
        // Only fields declared on the type itself, or public inherited ones, are found. An unknown
        // name gives null, and the next line then throws NullReferenceException.
        var f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        // Throws for fields the serializer would not write, so the scene sets nothing the
        // Inspector could not.
        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) throw new InvalidOperationException($"'{field}' wird nicht serialisiert");
        f.SetValue(target, value);
    }

    static PanelBinder.Binding Bind(GameObject panel, GameObject target, GameObject defaultChild, GameObject secondChild) =>
        new PanelBinder.Binding { panelRoot = panel, defaultChild = defaultChild, secondChild = secondChild, targetObjects = new List<GameObject> { target } };

    public static Scene Build() => new Scene().Load();

    Scene Load()
    {
        // Kamera
        var camGo = Make("Main Camera", null, typeof(Camera), typeof(PortraitAndTopHalfSetup), typeof(TopHalfCameraViewport),
            typeof(OrbitCamera), typeof(FrameLimiter), typeof(DoorCameraViewController));
        // The tag makes Camera.main return this camera, which ClickInteractor uses while
        // raycastCamera is empty.
        camGo.tag = "MainCamera";
        camGo.transform.position = new Vector3(0f, 3f, 10f);
        cam = camGo.GetComponent<Camera>();
        viewport = camGo.GetComponent<TopHalfCameraViewport>();
        frameLimiter = camGo.GetComponent<FrameLimiter>();
        orbit = camGo.GetComponent<OrbitCamera>();
        orbit.autoSetDistance = true;

        // Auto (Front zeigt nach -Z, die Kamera steht dahinter): zwei Schiebetüren, Heckklappe mit Pivot
        var car = Make("Car", null);
        // The half turn negates local x and z. LeftDoor at local x -1 sits at world x 1, and the
        // hatch at local z -2.2 sits at world z 2.2, on the side facing the camera at z 10.
        car.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        orbit.target = car.transform;
        leftDoor = Box("LeftDoor", car.transform, new Vector3(-1f, 0.8f, 0f), new Vector3(0.3f, 1f, 1.4f), typeof(SlidingDoorController)).GetComponent<SlidingDoorController>();
        rightDoor = Box("RightDoor", car.transform, new Vector3(1f, 0.8f, 0f), new Vector3(0.3f, 1f, 1.4f), typeof(SlidingDoorController)).GetComponent<SlidingDoorController>();
        hatch = Box("Hatch", car.transform, new Vector3(0f, 0.9f, -2.2f), new Vector3(1f, 0.8f, 0.1f), typeof(HatchDoorController)).GetComponent<HatchDoorController>();
        // The pivot is a sibling of the hatch, not its parent. Local y 1.3 is the top edge of the
        // hatch box: centre 0.9 plus half of 0.8.
        hatch.pivot = Make("HatchPivot", car.transform).transform;
        hatch.pivot.localPosition = new Vector3(0f, 1.3f, -2.2f);
        // Flow is a root, not under the car, so its position is in world space and the half turn
        // does not apply.
        flow = Box("Flow", null, new Vector3(-1.8f, 0.5f, -1f), new Vector3(0.5f, 1f, 0.5f));

        // Systeme: Klick-Quelle und ihre Listener
        var systems = Make("Systems", null, typeof(ClickInteractor), typeof(DoorClickOpener), typeof(PanelBinder),
            typeof(InputBlockingExample), typeof(UIRaycastDebugger));
        Make("EventSystem", null, typeof(EventSystem));

        // UI
        canvas = Make("Canvas", null, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        var c = canvas.transform;
        restorePanel = UI("RestorePanel", c, 40, 1720, 1000, 160);
        var restore = UI("Restore", restorePanel.transform, 760, 30, 200, 100, typeof(Button));

        // The left, right and flow panels share one rectangle, x 40 to 1040 by y 1240 to 1700.
        var leftPanel = UI("LeftDoorPanel", c, 40, 1240, 1000, 460);
        chatIntro = UI("ChatIntro", leftPanel.transform, 20, 360, 960, 90);
        var chatButton = UI("ChatButton", chatIntro.transform, 760, 5, 180, 80, typeof(Button));
        // The default and second child share one rectangle as well.
        var leftDefault = UI("LeftDefault", leftPanel.transform, 20, 260, 960, 90);
        var leftSecond = UI("LeftSecond", leftPanel.transform, 20, 260, 960, 90);
        chatPanelRoot = UI("ChatPanel", leftPanel.transform, 20, 10, 960, 240);
        // There is no Image here, so the RectTransform is added explicitly. The anchors below
        // stretch it over the whole 960 by 240 chat panel.
        var chat = Make("Chat", chatPanelRoot.transform, typeof(RectTransform), typeof(ChatSequenceController));
        var chatRect = (RectTransform)chat.transform;
        chatRect.anchorMin = Vector2.zero;
        chatRect.anchorMax = Vector2.one;
        chatRect.sizeDelta = Vector2.zero;
        var messages = new List<GameObject>();
        // Bottom edges are at 200, 150 and 100 for i = 1 to 3. With height 40, the first message
        // ends exactly at the top, 240.
        for (int i = 1; i <= 3; i++) messages.Add(UI("Message" + i, chat.transform, 10, 250 - 50 * i, 600, 40));
        infoView = UI("InfoView", chatPanelRoot.transform, 10, 90, 940, 140);
        var infoButton = UI("InfoButton", chatPanelRoot.transform, 640, 170, 140, 60, typeof(Button));
        var closeButton = UI("Close", chatPanelRoot.transform, 800, 170, 140, 60, typeof(Button));
        var backButton = UI("Back", chatPanelRoot.transform, 640, 100, 140, 60, typeof(Button));
        var closeChat = UI("CloseChat", chatPanelRoot.transform, 10, 10, 200, 60, typeof(Button));
        var chatReset = UI("ChatReset", chatPanelRoot.transform, 230, 10, 200, 60, typeof(Button));

        var rightPanel = UI("RightDoorPanel", c, 40, 1240, 1000, 460);
        var rightDefault = UI("RightDefault", rightPanel.transform, 20, 260, 960, 90);
        var rightSecond = UI("RightSecond", rightPanel.transform, 20, 260, 960, 90);
        var hatchPanel = UI("HatchPanel", c, 40, 200, 1000, 240);
        var hatchContent = UI("HatchContent", hatchPanel.transform, 20, 20, 960, 200);
        var hatchDefault = UI("HatchDefault", hatchContent.transform, 0, 100, 960, 90);
        var hatchSecond = UI("HatchSecond", hatchContent.transform, 0, 100, 960, 90);
        var flowPanel = UI("FlowPanel", c, 40, 1240, 1000, 460);
        var flowDefault = UI("FlowDefault", flowPanel.transform, 20, 260, 960, 90);
        var flowSecond = UI("FlowSecond", flowPanel.transform, 20, 260, 960, 90);

        var resetButton = UI("ResetButton", c, 40, 40, 300, 120, typeof(Button));
        quit = UI("QuitButton", c, 390, 40, 300, 120, typeof(Button), typeof(QuitGame)).GetComponent<QuitGame>();
        quit.alsoQuitOnEscape = true;
        UI("LogButton", c, 740, 40, 300, 120, typeof(Button), typeof(UIButtonClickLogger));
        // Made last among the canvas children, so it is drawn on top and covers the full 1080 by
        // 1920 canvas. Alpha 0 keeps it out of VisibleUI, while raycastTarget still lets it take
        // UI raycasts.
        overlay = UI("Overlay", c, 0, 0, 1080, 1920, typeof(UIPassThroughRaycast));
        overlay.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        overlay.GetComponent<Image>().raycastTarget = true;

        panelBinder = systems.GetComponent<PanelBinder>();
        leftBinding = Bind(leftPanel, leftDoor.gameObject, leftDefault, leftSecond);
        rightBinding = Bind(rightPanel, rightDoor.gameObject, rightDefault, rightSecond);
        hatchBinding = Bind(hatchPanel, hatch.gameObject, hatchDefault, hatchSecond);
        hatchBinding.contentRoot = hatchContent;
        hatchBinding.toggleContentOnly = true;
        flowBinding = Bind(flowPanel, flow, flowDefault, flowSecond);
        panelBinder.bindings.AddRange(new[] { leftBinding, rightBinding, hatchBinding, flowBinding });
        panelBinder.globalResetButton = resetButton.GetComponent<Button>();

        doorView = camGo.GetComponent<DoorCameraViewController>();
        doorView.leftDoor = leftDoor;
        doorView.rightDoor = rightDoor;
        doorView.leftDoorViewPosition = new Vector3(6.8f, 1.6f, 0f);
        doorView.leftDoorViewEuler = new Vector3(8f, -90f, 0f);
        doorView.restoreButton = restore.GetComponent<Button>();
        doorView.restorePanel = restorePanel;

        // Chat: Sequenz, Panel-Steuerung, Info-Ansicht
        chatSequence = chat.GetComponent<ChatSequenceController>();
        chatSequence.messages = messages;
        // One delay per message: three entries for three messages.
        chatSequence.perMessageDelaySeconds = new List<float> { 0f, 1f, 1.5f };
        // ChatPanelController.Awake writes this field again from panelRootForChildSwitching, which
        // is the same panel here.
        chatSequence.assignedPanelRoot = leftPanel;
        chatSequence.resetToDefaultButton = chatReset.GetComponent<Button>();
        chatSequence.buttonToHideDuringChat = resetButton;
        // ChatPanelController.Awake subscribes to this event, so it has to exist before the roots
        // are activated at the end of Load.
        chatSequence.onSequenceCompleted = new UnityEvent();

        chatPanel = Make("ChatControl", c, typeof(RectTransform), typeof(ChatPanelController)).GetComponent<ChatPanelController>();
        chatPanel.chatButton = chatButton.GetComponent<Button>();
        chatPanel.chatSequenceObject = chat;
        chatPanel.panelRootForChildSwitching = leftPanel;
        // With panel switching, Start of ChatPanelController shows chatIntro and hides everything
        // in objectsToActivateOnChatOpen, including the chat panel added below.
        chatPanel.enablePanelSwitching = true;
        chatPanel.originalPanel = chatIntro;
        chatPanel.objectsToActivateOnChatOpen.Add(chatPanelRoot);
        chatPanel.closeChatButton = closeChat.GetComponent<Button>();

        chatInfo = Make("ChatInfo", c, typeof(RectTransform), typeof(ChatInfoPanelController)).GetComponent<ChatInfoPanelController>();
        // These fields are private, so they go through Set, which checks that they are serialized.
        Set(chatInfo, "panelMappings", new List<ChatInfoPanelController.PanelChatMapping> { new ChatInfoPanelController.PanelChatMapping
            { panelRoot = chatPanelRoot, chatSequenceController = chatSequence, infoContentRoots = new List<GameObject> { infoView } } });
        Set(chatInfo, "infoButton", infoButton.GetComponent<Button>());
        Set(chatInfo, "closeButton", closeButton.GetComponent<Button>());
        Set(chatInfo, "backButton", backButton.GetComponent<Button>());
        closeButton.GetComponent<Button>().onClick.AddListener(chatPanel.OnCloseChatButtonPressed); // persistenter Listener

        // Kabel: statisch und mit Physik-Kette
        staticCable = Cable("StaticCable", false, new Vector3(-3f, 1f, 2f), new Vector3(-1.5f, 1f, 4f));
        physicsCable = Cable("PhysicsCable", true, new Vector3(1.5f, 1f, 2f), new Vector3(3f, 1f, 4f));
        // Added directly rather than through Make, so it gets no Reset. OnValidate still reaches
        // it, because the cable's object is in the list and the message goes to all of its
        // components.
        cableLife = physicsCable.gameObject.AddComponent<CableRopeRandomizeAndGround>();
        cableLife.cableRope = physicsCable;

        // OnValidate is sent before activation, as on load in the editor, so it runs ahead of
        // every Awake.
        foreach (var go in all) go.SendMessage("OnValidate"); // der Editor beim Laden
        // Roots activate in creation order, so the camera components wake before the car, systems,
        // canvas and cables.
        foreach (var go in roots) go.SetActive(true);
        // Start runs only before the first update. One frame applies the Start-time setup, such as
        // listeners and hidden panels, before Build returns.
        Frames(1);
        return this;
    }

    CableRope Cable(string name, bool physics, Vector3 start, Vector3 end)
    {
        var rope = Make(name, null, typeof(CableRope)).GetComponent<CableRope>();
        rope.simulatePhysics = physics;
        // The anchors are children of the rope, which stays at the origin, so their world
        // positions here equal their local ones.
        rope.startAnchor = Make(name + "Start", rope.transform).transform;
        rope.startAnchor.position = start;
        rope.endAnchor = Make(name + "End", rope.transform).transform;
        rope.endAnchor.position = end;
        return rope;
    }

    // ---- Eingabe des Hosts ----

    public void Frames(int n) { for (int i = 0; i < n; i++) StandIn.Step(); }
    /// <summary>
    /// Converts seconds to frames at 60 per second, with a minimum of one. 1.5 s gives 90 frames;
    /// 0.005 s rounds to 0 and still gives 1.
    /// </summary>
    public void Wait(float seconds) => Frames(Mathf.Max(1, (int)Math.Round(seconds * 60)));

    /// <summary>
    /// Press and release happen on consecutive frames at the same point. The pointer moves 0
    /// pixels, so ClickInteractor sees a click, not a drag.
    /// </summary>
    public void Click(Vector2 p)
    {
        StandIn.SetMouse(p);
        StandIn.SetMouseButton(0, true);
        Frames(1);
        StandIn.SetMouseButton(0, false);
        Frames(1);
    }

    /// <summary>
    /// The pointer reaches the end point in equal moves, one per frame. With steps 0 it never
    /// leaves the start, and the release counts as a click there. A total move of 15 pixels or more
    /// is a drag for ClickInteractor.
    /// </summary>
    public void Drag(Vector2 from, Vector2 to, int steps = 10)
    {
        StandIn.SetMouse(from);
        StandIn.SetMouseButton(0, true);
        Frames(1);
        for (int i = 1; i <= steps; i++) { StandIn.SetMouse(from + (to - from) * (i / (float)steps)); Frames(1); }
        StandIn.SetMouseButton(0, false);
        Frames(1);
    }

    /// <summary>
    /// Finger 0 is down for one frame and then lifted at the same point, taking the touch path of
    /// ClickInteractor.
    /// </summary>
    public void Tap(Vector2 p)
    {
        StandIn.SetTouch(0, p);
        Frames(1);
        StandIn.SetTouch(0, null);
        Frames(1);
    }

    public void Key(KeyCode key)
    {
        StandIn.SetKey(key, true);
        Frames(1);
        StandIn.SetKey(key, false);
        Frames(1);
    }

    /// <summary>Klickt die Mitte eines sichtbaren, bedienbaren Buttons; false, wenn es ihn so nicht gibt.</summary>
    public bool Button(string name)
    {
        // FindObjectsOfType skips inactive objects. If several buttons share a name, only the
        // first one found is tried.
        var button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name);
        if (button == null || !button.interactable || !Visible(button.gameObject)) return false;
        var corners = new Vector3[4];
        ((RectTransform)button.transform).GetWorldCorners(corners);
        // GetWorldCorners lists bottom-left, top-left, top-right, bottom-right, so corners 0 and 2
        // average to the centre.
        Click((corners[0] + corners[2]) / 2f);
        return true;
    }

    // Aktiv und nicht unter einer CanvasGroup mit alpha 0
    public static bool Visible(GameObject go)
    {
        // Checks only activity and CanvasGroup alpha; overlap by other UI and positions off screen
        // are not considered.
        if (!go.activeInHierarchy) return false;
        for (Transform t = go.transform; t != null; t = t.parent)
            if (t.GetComponent<CanvasGroup>() is CanvasGroup g && g.alpha <= 0f) return false;
        return true;
    }

    /// <summary>
    /// GetComponentsInChildren skips inactive images; the alpha test drops fully transparent ones
    /// such as the overlay.
    /// </summary>
    public IEnumerable<string> VisibleUI() =>
        canvas.GetComponentsInChildren<Image>().Where(i => i.color.a > 0f && Visible(i.gameObject)).Select(i => i.name);
}
