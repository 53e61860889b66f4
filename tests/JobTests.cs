/*
 * Drives the start scene through one short scenario per job. The shared scene s is used to click,
 * tap, drag, press keys and advance time, and each test then checks transforms, active flags,
 * static input state and captured log lines. Time-based checks wait a little longer than an
 * animation or delay needs, so they test end poses rather than single frames. A test that hooks a
 * static event, such as Application.quitting, removes its handler again itself.
 */
using System.Collections.Generic;
using System.Linq;
using DALDARIO.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Ein kurzer Test je Job aus shared/jobs.md, durch die Szene des Starts.</summary>
public class JobTests : SceneTest
{
    /// <summary>
    /// The tap runs inside Clicks, which collects the reported clicks. Assert.Single fails if the
    /// simulated mouse produced a second click, and it returns the one click so its isTouch flag
    /// can be checked. The last check shows that opening the left door shows its panel while the
    /// hatch content, shown by the first click, is no longer active.
    /// </summary>
    [Fact]
    public void Job01_ClickOnDoorTogglesIt()
    {
        s.Click(HatchPx);
        Assert.True(s.hatch.IsOpen);
        // ein Tippen (der Player simuliert dazu die Maus) ist ein Klick, nicht zwei
        Assert.True(Assert.Single(Clicks(() => s.Tap(FlowPx))).isTouch);
        Assert.True(s.flowBinding.panelRoot.activeSelf);
        s.Click(LeftDoorPx);
        Assert.True(s.leftDoor.IsOpen);
        Assert.False(s.rightDoor.IsOpen);
        Assert.True(s.leftBinding.panelRoot.activeSelf && !s.hatchBinding.contentRoot.activeSelf);
    }

    /// <summary>
    /// At 0.1 s the door has already passed x = -1.6, moving outward from its closed x of -1, while
    /// z is still below 3, so the outward step comes before the slide. After 0.7 s in all it rests
    /// at (-2, 0.8, 10), and 0.7 s of closing brings it back to (-1, 0.8, 0).
    /// </summary>
    [Fact]
    public void Job02_SlidingDoorMovesOutwardFirstThenBackAndCloses()
    {
        var door = s.leftDoor.transform;
        s.leftDoor.Open();
        s.Wait(0.1f);
        Assert.True(door.localPosition.x < -1.6f && door.localPosition.z < 3f, $"early pose {door.localPosition}");
        s.Wait(0.6f);
        Near(new Vector3(-2f, 0.8f, 10f), door.localPosition);
        s.leftDoor.Close();
        s.Wait(0.7f);
        Assert.False(s.leftDoor.IsOpen);
        Near(new Vector3(-1f, 0.8f, 0f), door.localPosition);
    }

    /// <summary>
    /// When closed, the hatch hangs 0.4 below a pivot at height 1.3 (0.9 = 1.3 - 0.4). Opened by
    /// 75° it shows an x rotation of 285 (= -75), and the door point turns on that radius: y = 1.3
    /// - 0.4·cos75° ≈ 1.196 and z = -2.2 + 0.4·sin75° ≈ -1.814.
    /// </summary>
    [Fact]
    public void Job03_HatchRotatesAroundItsPivot()
    {
        var hatch = s.hatch.transform;
        s.hatch.Open();
        s.Wait(0.6f);
        Assert.Equal(285f, hatch.localRotation.eulerAngles.x, 1);
        Near(new Vector3(0f, 1.3f - 0.4f * Mathf.Cos(75f * Mathf.Deg2Rad), -2.2f + 0.4f * Mathf.Sin(75f * Mathf.Deg2Rad)), hatch.localPosition);
        s.hatch.ToggleOpen();
        s.Wait(0.6f);
        Near(new Vector3(0f, 0.9f, -2.2f), hatch.localPosition);

        // Im Inspector gesetzt: eine eigene Klappe, Achse, Winkel und Dauer
        var rig = new GameObject("Rig");
        // The rig stays inactive while the private fields are set through Scene.Set, so the
        // component's Awake runs only after door, axis, angle, duration and curve are in place.
        rig.SetActive(false);
        var lid = new GameObject("Lid").transform;
        lid.position = new Vector3(0f, 0f, 1f);
        var own = rig.AddComponent<HatchDoorController>();
        own.pivot = rig.transform;
        Scene.Set(own, "door", lid);
        Scene.Set(own, "localAxis", Vector3.up);
        Scene.Set(own, "openAngle", 90f);
        Scene.Set(own, "duration", 0.2f);
        Scene.Set(own, "angleCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        rig.SetActive(true);
        s.Frames(1);
        own.Open();
        s.Wait(0.25f);
        // Turning the lid at (0, 0, 1) by 90° about up, around a pivot at the origin, gives (1, 0,
        // 0). This is reached within the 0.25 s wait for a 0.2 s duration, while the pivot's own
        // rotation stays identity.
        Near(new Vector3(1f, 0f, 0f), lid.position);
        Assert.Equal(Quaternion.identity, rig.transform.rotation);
    }

    /// <summary>
    /// OpenLeftDoorView jumps the camera to the left door pose (6.8, 1.6, 0) with field of view
    /// 40.5, turns orbiting off and raises the static input block. The blocker is a child of the
    /// canvas but takes no raycasts itself. After Restore and 0.5 s the camera is back at (0, 3,
    /// 10) with a field of view of 60, checked to three decimals so the smooth return may land
    /// within rounding.
    /// </summary>
    [Fact]
    public void Job04_DoorViewJumpsBlocksAndRestores()
    {
        OpenLeftDoorView();
        Near(new Vector3(6.8f, 1.6f, 0f), s.cam.transform.position);
        Assert.Equal(40.5f, s.cam.fieldOfView);
        Assert.False(s.orbit.enabled);
        Assert.True(s.restorePanel.activeInHierarchy && s.doorView.restoreButton.gameObject.activeSelf);
        Assert.True(DoorCameraViewController.IsInputBlocked);
        Assert.False(DoorCameraViewController.CanProcessInput());
        var blocker = GameObject.Find("InputBlocker_DoorView");
        Assert.Same(s.canvas.transform, blocker.transform.parent);
        Assert.False(blocker.GetComponent<Image>().raycastTarget);

        Assert.True(s.Button("Restore"));
        s.Wait(0.5f);
        Near(new Vector3(0f, 3f, 10f), s.cam.transform.position);
        Assert.Equal(60f, s.cam.fieldOfView, 3);
        Assert.True(s.orbit.enabled);
        Assert.False(s.restorePanel.activeSelf);
        Assert.True(DoorCameraViewController.CanProcessInput());
    }

    /// <summary>
    /// A horizontal 400 px drag turns the camera around the car, and it moves by more than 1 unit.
    /// Its distance from the origin (√109 ≈ 10.44 from the start (0, 3, 10)) and its height of 3
    /// stay the same. Stepping that distance along its forward axis lands within 0.05 of the
    /// origin, so it still looks at the target.
    /// </summary>
    [Fact]
    public void Job05_DragOrbitsTheCameraAroundTheCar()
    {
        Vector3 before = s.cam.transform.position;
        s.Drag(new Vector2(300, 700), new Vector2(700, 700));
        s.Wait(1f);
        Vector3 after = s.cam.transform.position;
        Assert.True(Vector3.Distance(before, after) > 1f);
        Assert.Equal(before.magnitude, after.magnitude, 2);
        Assert.Equal(3f, after.y, 2);
        Near(Vector3.zero, s.cam.transform.position + s.cam.transform.forward * after.magnitude, 0.05f);

        // Gedrückt halten ohne Ziehen: die Kamera folgt dem Ziel weiter
        Transform car = s.orbit.target;
        // Holding the button over empty screen without moving is no drag, so the orbit keeps
        // tracking: moving the car by (0, 0, -5) moves the camera by the same amount.
        StandIn.SetMouse(NothingPx);
        StandIn.SetMouseButton(0, true);
        s.Frames(1);
        car.position += new Vector3(0f, 0f, -5f);
        s.Wait(0.5f);
        Near(after + new Vector3(0f, 0f, -5f), s.cam.transform.position, 0.05f);
        // Snap bei gehaltener Taste: die Eingabe ruht, die Kamera fährt in die Snap-Pose
        s.orbit.SnapToRightSide();
        s.Wait(2f);
        Near(car.position + new Vector3(10f, 3f, 0f), s.cam.transform.position, 0.05f);
        StandIn.SetMouseButton(0, false);
        s.Frames(1);
        // Snap mit eigener Pitch unter der Start-Pitch: kurz darf sie darunter
        s.orbit.SnapToYawFromStart(90f, true, 0f);
        s.Wait(0.3f);
        Assert.True(s.cam.transform.position.y < 0.5f, s.cam.transform.position.ToString());
    }

    /// <summary>
    /// Clicking the flow target shows its panel with only the default child, and clicking it again
    /// hides the panel. A click on empty space also hides an open panel.
    /// </summary>
    [Fact]
    public void Job06_ClickShowsToggleAndHidesPanels()
    {
        GameObject panel = s.flowBinding.panelRoot;
        s.Click(FlowPx);
        Assert.True(panel.activeSelf && s.flowBinding.defaultChild.activeSelf && !s.flowBinding.secondChild.activeSelf);
        s.Click(FlowPx);
        Assert.False(panel.activeSelf);
        s.Click(FlowPx);
        s.Click(NothingPx);
        Assert.False(panel.activeSelf);
    }

    /// <summary>
    /// With the default timing the second message appears after about 1 s and the third by 2.55 s.
    /// Only when the last message is shown does the left panel swap to its second child, and
    /// onSequenceCompleted fires exactly once. GameObject.Find returns only active objects, so null
    /// means the reset button is inactive.
    /// </summary>
    [Fact]
    public void Job07_ChatShowsMessagesOneByOneThenSecondChild()
    {
        int completed = 0;
        s.chatSequence.onSequenceCompleted.AddListener(() => completed++);
        OpenLeftDoorView();
        Assert.True(s.Button("ChatButton"));
        var m = s.chatSequence.messages;
        Assert.True(m[0].activeSelf && !m[1].activeSelf);
        s.Wait(1.05f);
        Assert.True(m[1].activeSelf && !m[2].activeSelf);
        Assert.False(s.leftBinding.secondChild.activeSelf);
        s.Wait(1.5f);
        Assert.True(m[2].activeSelf);
        Assert.True(s.leftBinding.secondChild.activeSelf && !s.leftBinding.defaultChild.activeSelf);
        Assert.Equal(1, completed);
        Assert.Null(GameObject.Find("ResetButton")); // während des Chats ausgeblendet
    }

    /// <summary>
    /// Opening the chat sets the static IsAnyChatActive flag, hides the intro and makes the chat
    /// button non-interactable. CloseChat undoes all three.
    /// </summary>
    [Fact]
    public void Job08_ChatButtonOpensAndCloseButtonClosesTheChat()
    {
        OpenLeftDoorView();
        s.Button("ChatButton");
        Assert.True(ChatPanelController.IsAnyChatActive);
        Assert.True(s.chatPanel.IsChatOpen());
        Assert.False(s.chatPanel.chatButton.interactable);
        Assert.True(s.chatPanelRoot.activeSelf && !s.chatIntro.activeSelf);
        Assert.True(s.Button("CloseChat"));
        Assert.False(ChatPanelController.IsAnyChatActive);
        Assert.False(s.chatPanelRoot.activeSelf);
        Assert.True(s.chatIntro.activeSelf && s.chatPanel.chatButton.interactable);
    }

    /// <summary>
    /// While the info view is open (alpha 1), the chat sequence is hidden and not running, so the 2
    /// s wait does not advance it and the info button can no longer be pressed. After Back, the
    /// second message still needs the full delay of about 1 s, so the paused time did not count.
    /// </summary>
    [Fact]
    public void Job09_InfoViewPausesChatAndBackResumesIt()
    {
        OpenLeftDoorView();
        s.Button("ChatButton");
        Assert.True(s.Button("InfoButton"));
        Assert.True(s.chatInfo.IsInfoOpen);
        Assert.Equal(1f, s.infoView.GetComponent<CanvasGroup>().alpha);
        Assert.False(Scene.Visible(s.chatSequence.gameObject));
        Assert.False(s.chatSequence.IsRunning);
        s.Wait(2f);
        Assert.False(s.chatSequence.messages[1].activeSelf);
        Assert.False(s.Button("InfoButton"));
        Assert.True(s.Button("Back"));
        Assert.True(Scene.Visible(s.chatSequence.gameObject));
        Assert.Equal(0f, s.infoView.GetComponent<CanvasGroup>().alpha);
        s.Wait(1.05f);
        Assert.True(s.chatSequence.messages[1].activeSelf);
    }

    /// <summary>
    /// With 128 points the last index is 127, and both ends lie on their anchors. The anchors are
    /// at height 1, so the lowest point is 1 - 1.5 × 0.35 = 0.475, checked to two decimals.
    /// </summary>
    [Fact]
    public void Job10_StaticCableSagsBetweenItsAnchors()
    {
        var lr = s.staticCable.GetComponent<LineRenderer>();
        Assert.Equal(128, lr.positionCount);
        Near(s.staticCable.startAnchor.position, lr.GetPosition(0));
        Near(s.staticCable.endAnchor.position, lr.GetPosition(127));
        float lowest = Enumerable.Range(0, 128).Min(i => lr.GetPosition(i).y);
        // Durchhang = (Länge 4 - Abstand 2,5) * sagFactor 0,35
        Assert.Equal(1f - 1.5f * 0.35f, lowest, 2);
    }

    /// <summary>
    /// The chain has 24 segments but 25 joints, because the last segment carries two. joints[23]
    /// links that segment to its predecessor, and joints[24], on the same object, links it to the
    /// kinematic end anchor. The first joint hangs on the kinematic start anchor, and each joint
    /// from 1 to 23 hangs on the previous segment's Rigidbody.
    /// </summary>
    [Fact]
    public void Job11_PhysicsCableChainsSegmentsBetweenAnchors()
    {
        var joints = s.physicsCable.GetComponentsInChildren<ConfigurableJoint>();
        Assert.Equal(25, joints.Length); // das letzte Segment hängt am Vorgänger und am End-Anker
        Assert.All(joints, j => Assert.NotNull(j.GetComponent<CapsuleCollider>()));
        var start = s.physicsCable.startAnchor.GetComponent<Rigidbody>();
        Assert.True(start.isKinematic && s.physicsCable.endAnchor.GetComponent<Rigidbody>().isKinematic);
        Assert.Same(start, joints[0].connectedBody);
        for (int i = 1; i < 24; i++) Assert.Same(joints[i - 1].GetComponent<Rigidbody>(), joints[i].connectedBody);
        Assert.Same(joints[23].gameObject, joints[24].gameObject);
        Assert.Same(s.physicsCable.endAnchor.GetComponent<Rigidbody>(), joints[24].connectedBody);
        // Kein Gelenk ist beim Aufbau über sein Limit gespannt: die Kette behält ihre Länge
        Assert.All(joints, j => Assert.True(j.linearLimit.limit >= Vector3.Distance(j.transform.position, j.connectedBody.transform.position)));
        var lr = s.physicsCable.GetComponent<LineRenderer>();
        Near(s.physicsCable.startAnchor.position, lr.GetPosition(0));
        Near(s.physicsCable.endAnchor.position, lr.GetPosition(lr.positionCount - 1));
    }

    /// <summary>
    /// After two frames, neighbouring segments ignore each other's collisions while segments two
    /// apart still collide, and every segment has a nonzero velocity. BuildCable replaces the
    /// chain, and one frame later the 24 new segments again ignore their neighbours.
    /// </summary>
    [Fact]
    public void Job12_CableLifeKicksSegmentsAndCollectsAgainAfterRebuild()
    {
        s.Frames(2);
        var cols = s.physicsCable.GetComponentsInChildren<CapsuleCollider>();
        Assert.True(Physics.GetIgnoreCollision(cols[0], cols[1]));
        Assert.False(Physics.GetIgnoreCollision(cols[0], cols[2]));
        Assert.All(cols, c => Assert.True(c.GetComponent<Rigidbody>().velocity.magnitude > 0f));
        s.physicsCable.BuildCable();
        s.Frames(1);
        var fresh = s.physicsCable.GetComponentsInChildren<CapsuleCollider>();
        Assert.Equal(24, fresh.Length);
        Assert.True(Physics.GetIgnoreCollision(fresh[5], fresh[6]));
    }

    /// <summary>
    /// The quit button and Escape each raise Application.quitting, giving a count of 2. The finally
    /// block removes the handler even if a step inside throws, so the static event does not keep
    /// counting in later tests.
    /// </summary>
    [Fact]
    public void Job13_QuitButtonAndEscapeQuit()
    {
        int quits = 0;
        System.Action onQuit = () => quits++;
        Application.quitting += onQuit;
        try
        {
            Assert.True(s.Button("QuitButton"));
            s.Key(KeyCode.Escape);
        }
        finally { Application.quitting -= onQuit; }
        Assert.Equal(2, quits);
    }

    /// <summary>
    /// Each tuple compares vSync count, target frame rate and render frame interval in one
    /// assertion. Focused, the scene runs at (1, 60, 1). After 5.1 s without input only the render
    /// interval rises to 2, and a Space press brings it back to 1. Losing focus switches to (0, 15,
    /// 2) until focus returns.
    /// </summary>
    [Fact]
    public void Job14_FrameLimiterThrottlesWhenIdleAndUnfocused()
    {
        Assert.Equal((1, 60, 1), (QualitySettings.vSyncCount, Application.targetFrameRate, UnityEngine.Rendering.OnDemandRendering.renderFrameInterval));
        s.Wait(5.1f);
        Assert.Equal(2, UnityEngine.Rendering.OnDemandRendering.renderFrameInterval);
        s.Key(KeyCode.Space);
        Assert.Equal(1, UnityEngine.Rendering.OnDemandRendering.renderFrameInterval);
        StandIn.SetFocus(false);
        Assert.Equal((0, 15, 2), (QualitySettings.vSyncCount, Application.targetFrameRate, UnityEngine.Rendering.OnDemandRendering.renderFrameInterval));
        StandIn.SetFocus(true);
        Assert.Equal((1, 60, 1), (QualitySettings.vSyncCount, Application.targetFrameRate, UnityEngine.Rendering.OnDemandRendering.renderFrameInterval));
    }

    /// <summary>
    /// The screen is 1080×1920, windowed, in portrait. Camera rects are normalised with y counted
    /// from the bottom, so TopHalf is (0, 0.5, 1, 0.5), and Custom copies customRect as it is. The
    /// second object is inactive while PortraitAndTopHalfSetup is added, so setTopHalfViewport is
    /// already true when the component wakes.
    /// </summary>
    [Fact]
    public void Job15_ViewportModesAndPortraitSetup()
    {
        Assert.Equal((1080, 1920, ScreenOrientation.Portrait, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.orientation, Screen.fullScreenMode));
        Assert.Equal(new Rect(0, 0, 1, 1), s.cam.rect);
        s.viewport.mode = TopHalfCameraViewport.ViewportMode.TopHalf;
        s.viewport.Apply();
        Assert.Equal(new Rect(0, 0.5f, 1, 0.5f), s.cam.rect);
        s.viewport.mode = TopHalfCameraViewport.ViewportMode.Custom;
        s.viewport.customRect = new Rect(0.1f, 0.2f, 0.3f, 0.4f);
        s.viewport.Apply();
        Assert.Equal(new Rect(0.1f, 0.2f, 0.3f, 0.4f), s.cam.rect);

        var go = new GameObject("Second Camera");
        go.SetActive(false);
        go.AddComponent<PortraitAndTopHalfSetup>().setTopHalfViewport = true;
        go.SetActive(true);
        Assert.Equal(new Rect(0, 0.5f, 1, 0.5f), go.GetComponent<Camera>().rect);
    }

    /// <summary>
    /// (890, 100) is the screen point where LogButton sits. The log text is matched in full, with
    /// two decimals per coordinate.
    /// </summary>
    [Fact]
    public void Job16_ButtonClickLogsPointerAndName()
    {
        s.Button("LogButton");
        Assert.Contains("UIButtonClickLogger: Button.onClick fired at screen=(890.00, 100.00) (button='LogButton').", logs);
    }

    /// <summary>
    /// A UI raycast at the LogButton point hits LogButton first while the overlay passes rays
    /// through. With passThrough off, the same ray stops at the Overlay.
    /// </summary>
    [Fact]
    public void Job17_PassThroughOverlayLetsRaycastsThrough()
    {
        var results = new List<RaycastResult>();
        var data = new PointerEventData(EventSystem.current) { position = new Vector2(890, 100) };
        EventSystem.current.RaycastAll(data, results);
        Assert.Equal("LogButton", results[0].gameObject.name);
        s.overlay.GetComponent<UIPassThroughRaycast>().passThrough = false;
        EventSystem.current.RaycastAll(data, results);
        Assert.Equal("Overlay", results[0].gameObject.name);
    }

    /// <summary>
    /// With the hatch panel open, a mouse down at (100, 350) hits three UI elements, which are
    /// logged top first with indices 0 to 2. Substring(37) drops the 37-character prefix
    /// "UIRaycastDebugger MouseDown: hit UI='", so only the names and their details are compared.
    /// </summary>
    [Fact]
    public void Job18_RaycastDebuggerLogsUIUnderPointerTopFirst()
    {
        s.Click(HatchPx);
        s.Click(new Vector2(100, 350));
        Assert.Equal(new[] { "HatchDefault' (module=GraphicRaycaster, distance=0, index=0)", "HatchContent' (module=GraphicRaycaster, distance=0, index=1)",
            "HatchPanel' (module=GraphicRaycaster, distance=0, index=2)" },
            logs.Where(l => l.StartsWith("UIRaycastDebugger MouseDown: hit UI='")).Select(l => l.Substring(37)));
        s.Click(NothingPx);
        Assert.True(Logged("UIRaycastDebugger MouseUp: No UI under pointer."));
        Object.Destroy(EventSystem.current.gameObject);
        s.Click(NothingPx);
        Assert.True(Logged("UIRaycastDebugger: No EventSystem in scene."));
    }

    /// <summary>
    /// Before any block, a left click, a one-frame right button press and a UI button call are each
    /// processed and logged. The logs are cleared after the door view opens, so only the blocked
    /// phase is checked: the click is not processed, and the button call logs that it was blocked.
    /// </summary>
    [Fact]
    public void Job19_OtherScriptsHandleInputOnlyWhenNotBlocked()
    {
        var example = Object.FindObjectOfType<InputBlockingExample>();
        s.Click(NothingPx);
        StandIn.SetMouseButton(1, true);
        s.Frames(1);
        StandIn.SetMouseButton(1, false);
        example.OnUIButtonClicked();
        Assert.True(Logged("Mausklick verarbeitet!") && Logged("Rechtsklick verarbeitet!") && Logged("UI-Button wurde geklickt und verarbeitet!"));
        OpenLeftDoorView();
        logs.Clear();
        s.Click(NothingPx);
        example.OnUIButtonClicked();
        Assert.False(Logged("Mausklick verarbeitet!"));
        Assert.True(Logged("Button-Klick wurde blockiert, da Türansicht aktiv ist."));
    }

    /// <summary>
    /// SendMessage reaches methods by name, including private ones, so OnValidate and Reset run
    /// here in play. The rope clamps 1000 segments to 256 and 1 render point to 2, and a zero
    /// radius still gives a width of 0.002. Reset restores four corner vertices and tiled mode,
    /// turns off the overlay's raycastTarget, refills the messages with Message1 to Message3 and
    /// finds Car as the orbit target.
    /// </summary>
    [Fact]
    public void Job20_InspectorCallbacksThroughSendMessage()
    {
        var rope = s.staticCable;
        rope.segmentCount = 1000;
        rope.visualRadius = 0f;
        rope.renderPoints = 1;
        rope.gameObject.SendMessage("OnValidate");
        Assert.Equal((256, 2, 0.002f), (rope.segmentCount, rope.renderPoints, rope.GetComponent<LineRenderer>().widthMultiplier));

        s.viewport.mode = TopHalfCameraViewport.ViewportMode.TopHalf;
        s.viewport.gameObject.SendMessage("OnValidate");
        Assert.Equal(new Rect(0, 0.5f, 1, 0.5f), s.cam.rect);

        var lr = rope.GetComponent<LineRenderer>();
        lr.numCornerVertices = 0;
        rope.gameObject.SendMessage("Reset");
        Assert.Equal((4, LineTextureMode.Tile), (lr.numCornerVertices, lr.textureMode));

        var image = s.overlay.GetComponent<Image>();
        s.overlay.SendMessage("Reset");
        Assert.False(image.raycastTarget);

        s.chatSequence.messages.Clear();
        s.chatSequence.gameObject.SendMessage("Reset");
        Assert.Equal(new[] { "Message1", "Message2", "Message3" }, s.chatSequence.messages.Select(m => m.name));

        s.orbit.target = null;
        s.orbit.gameObject.SendMessage("Reset");
        Assert.Equal("Car", s.orbit.target.name);

        // Die Türen nehmen ihr eigenes Transform; OnDrawGizmosSelected zeichnet (im Editor) den Pfad in Gelb
        var door = new GameObject("Door");
        door.transform.localPosition = new Vector3(-1f, 0f, 0f);
        // The door is inactive during Reset and the gizmo call, so its Awake runs only after
        // activation. It then opens from its own (-1, 0, 0) by the same (-1, 0, 10) offset as the
        // left door, ending at (-2, 0, 10).
        door.SetActive(false);
        var slider = door.AddComponent<SlidingDoorController>();
        door.SendMessage("Reset");
        door.SendMessage("OnDrawGizmosSelected");
        Assert.Equal(Color.yellow, Gizmos.color);
        door.SetActive(true);
        s.Frames(1);
        slider.Open();
        s.Wait(0.8f);
        Near(new Vector3(-2f, 0f, 10f), door.transform.position);
    }
}
