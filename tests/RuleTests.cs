/*
 * Pins down the rules the jobs rest on: the per-frame click gate, click versus drag, door and door
 * view branches, orbit limits, panel switching, chat timing and reset paths, cable setup and the
 * Escape switch. It also covers the warnings and errors the components log when setup is missing.
 * Each class groups one component area, starts from the scene s and reads logs through Logged.
 */
using System.Collections.Generic;
using DALDARIO.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Die Regeln, Zweige und Fehlerwege, auf denen die Jobs ruhen.</summary>
public class ClickRuleTests : SceneTest
{
    /// <summary>
    /// TryLockThisFrame grants each channel name once per frame. A second "doors" lock in the same
    /// frame fails, a different channel still succeeds, and one frame later "doors" is free again.
    /// </summary>
    [Fact]
    public void GateLocksOncePerFramePerChannel()
    {
        Assert.True(InputClickGate.TryLockThisFrame("doors"));
        Assert.False(InputClickGate.TryLockThisFrame("doors"));
        Assert.True(InputClickGate.TryLockThisFrame("ui"));
        s.Frames(1);
        Assert.True(InputClickGate.TryLockThisFrame("doors"));
    }

    /// <summary>
    /// takeGate takes the "doors" channel on every click before the opener sees it, so the left
    /// door stays shut and the opener logs the lock. The finally block removes the handler from the
    /// static event. Afterwards, an active door view also blocks a click on the right door.
    /// </summary>
    [Fact]
    public void DoorClickIsIgnoredWhenGateIsTakenOrInputBlocked()
    {
        System.Action<ClickInteractor.ClickInfo> takeGate = _ => InputClickGate.TryLockThisFrame("doors");
        ClickInteractor.OnClick += takeGate;
        try
        {
            // danach anmelden, damit der Gate-Griff zuerst kommt
            var opener = Object.FindObjectOfType<DoorClickOpener>();
            opener.enabled = false; opener.enabled = true;
            s.panelBinder.enabled = false; s.panelBinder.enabled = true;
            s.Click(LeftDoorPx);
            Assert.False(s.leftDoor.IsOpen);
            Assert.True(Logged("DoorClickOpener: Gate locked by same frame"));
        }
        finally { ClickInteractor.OnClick -= takeGate; }

        OpenLeftDoorView();
        s.Click(RightDoorPx);
        Assert.False(s.rightDoor.IsOpen);
    }

    /// <summary>
    /// A 10 px move still counts as one click on Flow, while a 20 px move is a drag and reports no
    /// click, so the left door stays closed. The threshold therefore lies between these two
    /// distances.
    /// </summary>
    [Fact]
    public void DragPastThresholdIsNoClickButSmallMoveIs()
    {
        var clicks = Clicks(() => s.Drag(FlowPx, FlowPx + new Vector2(10, 0)));
        Assert.Equal("Flow", Assert.Single(clicks).hit.collider.name);
        Assert.Empty(Clicks(() => s.Drag(LeftDoorPx, LeftDoorPx + new Vector2(20, 0))));
        Assert.False(s.leftDoor.IsOpen);
    }

    /// <summary>
    /// The mouse click at the LogButton point is reported as over UI on release, with no 3D hit and
    /// pointer id -1. The tap on Flow reports touch pointer 0 with a hit and no UI, and it still
    /// opens the flow panel.
    /// </summary>
    [Fact]
    public void ClickReportsUIAndTouch()
    {
        var clicks = Clicks(() =>
        {
            s.Click(new Vector2(890, 100));
            s.Tap(FlowPx);
        });
        Assert.True(clicks[0].overUIOnRelease && !clicks[0].hasHit && !clicks[0].isTouch && clicks[0].pointerId == -1);
        Assert.True(clicks[1].isTouch && clicks[1].pointerId == 0 && clicks[1].hasHit && !clicks[1].overUIOnRelease);
        Assert.True(s.flowBinding.panelRoot.activeSelf);
    }
}

public class DoorRuleTests : SceneTest
{
    /// <summary>
    /// At 0.35 s the door is partway along z, between 1 and 9.9. SetOpen(false) clears IsOpen at
    /// once and turns the door back from that pose, so 0.2 s later z is lower but still above 0.1.
    /// After 0.55 s more the door is home at (-1, 0.8, 0).
    /// </summary>
    [Fact]
    public void SlidingDoorReversesMidWayFromItsCurrentPose()
    {
        var door = s.leftDoor.transform;
        s.leftDoor.Open();
        s.Wait(0.35f);
        Vector3 mid = door.localPosition;
        Assert.True(mid.z > 1f && mid.z < 9.9f);
        s.leftDoor.SetOpen(false);
        Assert.False(s.leftDoor.IsOpen);
        s.Wait(0.2f);
        Assert.True(door.localPosition.z < mid.z && door.localPosition.z > 0.1f);
        s.Wait(0.55f);
        Near(new Vector3(-1f, 0.8f, 0f), door.localPosition);
    }

    /// <summary>
    /// The lid's object is active, so the component's setup runs during AddComponent. With no pivot
    /// set, it warns and creates "Lid_Pivot_Auto" under the lid's parent, at the lid's world
    /// position (1, 2, 3).
    /// </summary>
    [Fact]
    public void HatchWithoutPivotMakesOneAtTheDoorAndWarns()
    {
        var rig = new GameObject("Rig");
        var lid = new GameObject("Lid");
        lid.transform.SetParent(rig.transform);
        lid.transform.position = new Vector3(1f, 2f, 3f);
        var hatch = lid.AddComponent<HatchDoorController>();
        Assert.True(Logged("Warning: [HatchDoorController] Kein Pivot gesetzt an 'Lid'"));
        Assert.Equal("Lid_Pivot_Auto", hatch.pivot.name);
        Assert.Same(rig.transform, hatch.pivot.parent);
        Near(new Vector3(1f, 2f, 3f), hatch.pivot.position);
    }
}

public class DoorViewRuleTests : SceneTest
{
    /// <summary>
    /// Clicking the right door gives the left pose mirrored in x, (-6.8, 1.6, 0), with a pitch of
    /// 8° and a yaw of 90°, facing +x toward the origin.
    /// </summary>
    [Fact]
    public void RightDoorViewIsMirroredFromTheLeft()
    {
        s.Click(RightDoorPx);
        s.Frames(2);
        Near(new Vector3(-6.8f, 1.6f, 0f), s.cam.transform.position);
        Near(new Vector3(8f, 90f, 0f), s.cam.transform.rotation.eulerAngles);
    }

    /// <summary>
    /// With instantSwitch off, the camera is still between start and door pose after 6 frames: x is
    /// between 0.5 and 6, and the field of view between 60 and 40.5. It arrives within 0.4 s more.
    /// With smoothRestore off, RestorePreviousView restores position, field of view, input block
    /// and orbit within the same call.
    /// </summary>
    [Fact]
    public void SmoothSwitchAndHardRestore()
    {
        s.doorView.instantSwitch = false;
        s.doorView.smoothRestore = false;
        s.Click(LeftDoorPx);
        s.Frames(6);
        Vector3 between = s.cam.transform.position;
        Assert.True(between.x > 0.5f && between.x < 6f, between.ToString());
        Assert.True(s.cam.fieldOfView < 60f && s.cam.fieldOfView > 40.5f);
        s.Wait(0.4f);
        Near(new Vector3(6.8f, 1.6f, 0f), s.cam.transform.position);
        s.doorView.RestorePreviousView();
        Near(new Vector3(0f, 3f, 10f), s.cam.transform.position);
        Assert.Equal(60f, s.cam.fieldOfView);
        Assert.False(DoorCameraViewController.IsInputBlocked);
        Assert.True(s.orbit.enabled);
    }

    /// <summary>
    /// With the canvas destroyed, a new DoorCameraViewController finds no canvas for its input
    /// blocker, and one frame later it logs a warning.
    /// </summary>
    [Fact]
    public void NoCanvasNoBlockerButWarning()
    {
        Object.Destroy(s.canvas);
        var go = new GameObject("View");
        go.AddComponent<DoorCameraViewController>();
        s.Frames(1);
        Assert.True(Logged("Warning: DoorCameraViewController: Kein Canvas gefunden für Input-Blocker."));
    }
}

public class OrbitRuleTests : SceneTest
{
    /// <summary>
    /// Pitch is the elevation angle of the camera position as seen from the origin: for (0, 3, 10)
    /// it is asin(3/√109) ≈ 16.7°.
    /// </summary>
    float Pitch => Mathf.Asin(s.cam.transform.position.y / s.cam.transform.position.magnitude) * Mathf.Rad2Deg;

    /// <summary>
    /// A long drag down the screen raises the pitch to its cap of 65°. Dragging the other way
    /// lowers it only back to initialPitch.
    /// </summary>
    [Fact]
    public void PitchStaysBetweenStartPitchAndMaxPitch()
    {
        s.Drag(new Vector2(500, 1500), new Vector2(500, 100));
        s.Wait(2f);
        Assert.Equal(65f, Pitch, 1);
        s.Drag(new Vector2(500, 100), new Vector2(500, 1900));
        s.Wait(2f);
        Assert.Equal(s.orbit.initialPitch, Pitch, 1);
    }

    /// <summary>
    /// A 10 px drag turns nothing. With orbitCamera cleared the orbit stays enabled, yet the 400 px
    /// drag still leaves the camera at the door pose (6.8, 1.6, 0).
    /// </summary>
    [Fact]
    public void SmallMoveOrBlockedInputDoesNotTurn()
    {
        Vector3 start = s.cam.transform.position;
        s.Drag(new Vector2(500, 700), new Vector2(510, 700));
        s.Wait(0.5f);
        Near(start, s.cam.transform.position);

        s.doorView.orbitCamera = null; // Orbit bleibt an, nur die Blockierung hält sie an
        s.Click(LeftDoorPx);
        s.Frames(2);
        s.Drag(new Vector2(300, 700), new Vector2(700, 700));
        Near(new Vector3(6.8f, 1.6f, 0f), s.cam.transform.position);
    }

    /// <summary>
    /// Snaps measure yaw from the start pose. The right side gives (10, 3, 0) and the left side
    /// (-10, 3, 0), both at the start radius √109. A drag right after a snap leaves the camera
    /// where it is.
    /// </summary>
    [Fact]
    public void SnapTurnsFromStartYawAndIgnoresInputUntilRelease()
    {
        s.orbit.SnapToRightSide();
        s.Wait(2f);
        Near(new Vector3(10f, 3f, 0f), s.cam.transform.position, 0.05f);
        s.Drag(new Vector2(300, 700), new Vector2(700, 700));
        s.Wait(1f);
        Near(new Vector3(10f, 3f, 0f), s.cam.transform.position, 0.05f);
        s.orbit.SnapToLeftSide();
        s.Wait(2f);
        Near(new Vector3(-10f, 3f, 0f), s.cam.transform.position, 0.05f);
    }

    /// <summary>
    /// The offset appears in projection matrix element [1, 2] one frame after it is set to 0.2.
    /// Disabling the orbit sets it back to 0 at once, with no further frame.
    /// </summary>
    [Fact]
    public void ProjectionOffsetAppliedBeforeRenderAndUndoneWhenDisabled()
    {
        s.orbit.projectionVerticalOffset = 0.2f;
        s.Frames(1);
        Assert.Equal(0.2f, s.cam.projectionMatrix[1, 2], 4);
        s.orbit.enabled = false;
        Assert.Equal(0f, s.cam.projectionMatrix[1, 2], 4);
    }

    /// <summary>
    /// SyncFromCurrentTransform adopts a pose set directly on the camera, so the camera stays at
    /// (0, 5, 8) for 1 s instead of easing back.
    /// </summary>
    [Fact]
    public void SyncTakesOverAPoseSetFromOutside()
    {
        s.cam.transform.position = new Vector3(0f, 5f, 8f);
        s.orbit.SyncFromCurrentTransform();
        s.Wait(1f);
        Near(new Vector3(0f, 5f, 8f), s.cam.transform.position);
    }
}

public class PanelRuleTests : SceneTest
{
    /// <summary>
    /// Clicking the hatch while the flow panel is open closes the flow panel. On an empty click the
    /// hatch binding hides only its content root and leaves its panel root active.
    /// </summary>
    [Fact]
    public void AnotherTargetSwitchesAndContentOnlyKeepsTheRoot()
    {
        s.Click(FlowPx);
        s.Click(HatchPx);
        Assert.False(s.flowBinding.panelRoot.activeSelf);
        Assert.True(s.hatchBinding.contentRoot.activeSelf && s.hatchBinding.defaultChild.activeSelf);
        s.Click(NothingPx);
        Assert.False(s.hatchBinding.contentRoot.activeSelf);
        Assert.True(s.hatchBinding.panelRoot.activeSelf);
    }

    /// <summary>
    /// The anchored position is the flow point written as an offset from the screen centre (540,
    /// 960), so the new image covers the flow target and the click counts as over UI.
    /// </summary>
    [Fact]
    public void ClickOverUIIsIgnored()
    {
        var cover = new GameObject("Cover");
        cover.transform.SetParent(s.canvas.transform, false);
        var rt = cover.AddComponent<RectTransform>();
        rt.anchoredPosition = FlowPx - new Vector2(540, 960);
        cover.AddComponent<Image>();
        s.Click(FlowPx);
        Assert.False(s.flowBinding.panelRoot.activeSelf);
    }

    /// <summary>
    /// After the hatch has been open for 1 s, a point on it lies at (540, 1084). Clicking there
    /// closes the hatch and hides its content.
    /// </summary>
    [Fact]
    public void ClickOnOpenDoorClosesItAndHidesThePanel()
    {
        s.Click(HatchPx);
        s.Wait(1f);
        s.Click(new Vector2(540, 1084)); // die geöffnete Klappe
        Assert.False(s.hatch.IsOpen);
        Assert.False(s.hatchBinding.contentRoot.activeSelf);
    }

    /// <summary>
    /// SetPanelChildView switches a panel root between its default and second child, and both
    /// ResetButton and ResetAllPanelsGlobally bring back the default child. A root with no binding,
    /// here the canvas, only logs a warning. HasBindingForTransform is true for the flow target and
    /// false for the canvas.
    /// </summary>
    [Fact]
    public void ChildViewsAndResets()
    {
        GameObject panel = s.leftBinding.panelRoot;
        PanelBinder.SetPanelChildView(panel, PanelBinder.PanelChildView.Second);
        Assert.True(s.leftBinding.secondChild.activeSelf && !s.leftBinding.defaultChild.activeSelf);
        Assert.True(s.Button("ResetButton"));
        Assert.True(s.leftBinding.defaultChild.activeSelf && !s.leftBinding.secondChild.activeSelf);
        PanelBinder.SetPanelChildView(panel, PanelBinder.PanelChildView.Second);
        PanelBinder.ResetAllPanelsGlobally();
        Assert.True(s.leftBinding.defaultChild.activeSelf);
        PanelBinder.SetPanelChildView(s.canvas, PanelBinder.PanelChildView.Second);
        Assert.True(Logged("Warning: PanelBinder.SetPanelChildView: Kein Binding für panelRoot 'Canvas' gefunden."));
        Assert.True(PanelBinder.HasBindingForTransform(s.flow.transform));
        Assert.False(PanelBinder.HasBindingForTransform(s.canvas.transform));
    }

    /// <summary>
    /// A PanelBinder added with no bindings registers the scene's two sliding doors itself and logs
    /// each one.
    /// </summary>
    [Fact]
    public void WithoutBindingsSlidingDoorsAreRegistered()
    {
        new GameObject("Binder").AddComponent<PanelBinder>();
        Assert.True(Logged("PanelBinder: Auto-registering 2 SlidingDoorController(s) as bindings (fallback)."));
        Assert.True(Logged("PanelBinder: Auto-registered door 'LeftDoor'"));
    }
}

public class ChatRuleTests : SceneTest
{
    /// <summary>
    /// StartChat opens the left door view and presses the chat button, which is the shared start of
    /// these chat tests.
    /// </summary>
    void StartChat()
    {
        OpenLeftDoorView();
        s.Button("ChatButton");
    }

    /// <summary>
    /// In BetweenMessages mode, entry i is the wait after message i. The 0.5 s entry brings the
    /// second message by 0.55 s, and the 1 s entry brings the third by 1.55 s.
    /// </summary>
    [Fact]
    public void BetweenMessagesDelaysFollowThePreviousMessage()
    {
        s.chatSequence.delayMapping = ChatSequenceController.DelayMappingMode.BetweenMessages;
        s.chatSequence.perMessageDelaySeconds = new List<float> { 0.5f, 1f, 0f };
        StartChat();
        var m = s.chatSequence.messages;
        Assert.True(m[0].activeSelf && !m[1].activeSelf);
        s.Wait(0.55f);
        Assert.True(m[1].activeSelf && !m[2].activeSelf);
        s.Wait(1f);
        Assert.True(m[2].activeSelf);
    }

    /// <summary>
    /// By 3 s the chat has finished and swapped the panel to its second child. ChatReset returns
    /// the panel to default, and GameObject.Find, which sees only active objects, finds ResetButton
    /// again.
    /// </summary>
    [Fact]
    public void ResetButtonSetsPanelToDefaultAndRestoresHiddenButton()
    {
        StartChat();
        s.Wait(3f);
        Assert.True(s.leftBinding.secondChild.activeSelf);
        Assert.True(s.Button("ChatReset"));
        Assert.True(s.leftBinding.defaultChild.activeSelf && !s.leftBinding.secondChild.activeSelf);
        Assert.True(GameObject.Find("ResetButton") != null);
    }

    /// <summary>
    /// With auto hide on and a 1 s delay, the chat root is still shown at 3 s and gone at 4 s, and
    /// IsAnyChatActive is cleared as well.
    /// </summary>
    [Fact]
    public void ChatAutoHidesAfterTheSequence()
    {
        s.chatPanel.autoHideChatAfterSequence = true;
        s.chatPanel.autoHideDelay = 1f;
        StartChat();
        s.Wait(3f);
        Assert.True(s.chatPanelRoot.activeSelf);
        s.Wait(1f);
        Assert.False(s.chatPanelRoot.activeSelf);
        Assert.False(ChatPanelController.IsAnyChatActive);
    }

    /// <summary>
    /// ResetOnlyPanelStates brings back the default child but leaves the chat open.
    /// ResetAllChatAndPanelStates also closes the chat, hides the first message, shows the intro
    /// and re-enables the chat button. TriggerResetButton resets the panel and logs the call.
    /// </summary>
    [Fact]
    public void ChatPanelResetCalls()
    {
        OpenLeftDoorView();
        s.chatPanel.OnStartChatButtonPressed();
        s.Wait(3f);
        s.chatPanel.ResetOnlyPanelStates();
        Assert.True(s.leftBinding.defaultChild.activeSelf);
        Assert.True(s.chatPanel.IsChatOpen());
        s.chatPanel.ResetAllChatAndPanelStates();
        Assert.False(s.chatPanel.IsChatOpen() || s.chatPanelRoot.activeSelf || s.chatSequence.messages[0].activeSelf);
        Assert.True(s.chatIntro.activeSelf && s.chatPanel.chatButton.interactable);
        s.chatPanel.OnStartChatButtonPressed();
        s.Wait(3f);
        s.chatPanel.TriggerResetButton();
        Assert.True(s.leftBinding.defaultChild.activeSelf);
        Assert.True(Logged("ChatPanelController.TriggerResetButton: Triggering reset button"));
    }

    /// <summary>
    /// Before any chat is open, ShowInfo finds no active panel, warns and stays closed. The second
    /// controller is configured while inactive, by reflection on private fields: hideMode takes the
    /// HideMode value at index 1 of GetEnumValues, and one mapping joins the chat root, its
    /// sequence and the info view. The calls then toggle the sequence object, the info view and
    /// IsRunning.
    /// </summary>
    [Fact]
    public void InfoViewInSetActiveModeAndWithoutVisiblePanel()
    {
        s.chatInfo.ShowInfo();
        Assert.True(Logged("Warning: ChatInfoPanelController: Kein aktives Panel gefunden."));
        Assert.False(s.chatInfo.IsInfoOpen);

        var go = new GameObject("InfoSetActive");
        go.SetActive(false);
        var info = go.AddComponent<ChatInfoPanelController>();
        var setActive = typeof(ChatInfoPanelController).GetNestedType("HideMode").GetEnumValues().GetValue(1);
        typeof(ChatInfoPanelController).GetField("hideMode", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(info, setActive);
        typeof(ChatInfoPanelController).GetField("panelMappings", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(info,
            new List<ChatInfoPanelController.PanelChatMapping> { new ChatInfoPanelController.PanelChatMapping
                { panelRoot = s.chatPanelRoot, chatSequenceController = s.chatSequence, infoContentRoots = new List<GameObject> { s.infoView } } });
        go.SetActive(true);
        StartChat();
        info.ShowInfoForPanel(s.chatPanelRoot);
        Assert.False(s.chatSequence.gameObject.activeSelf);
        Assert.True(s.infoView.activeSelf);
        info.BackToChat();
        Assert.True(s.chatSequence.gameObject.activeSelf && s.chatSequence.IsRunning);
        Assert.False(s.infoView.activeSelf);
        info.PauseChatForPanel(s.chatPanelRoot);
        Assert.False(s.chatSequence.IsRunning);
        info.ResumeChatForPanel(s.chatPanelRoot);
        Assert.True(s.chatSequence.IsRunning);
        info.PauseChat();
        Assert.False(s.chatSequence.IsRunning);
        info.ResumeChat();
        Assert.True(s.chatSequence.IsRunning);
    }
}

public class CableRuleTests : SceneTest
{
    /// <summary>
    /// With sagFactor 0 the cable has no sag, so the middle point, index 64 of 128, stays at the
    /// anchor height of 1.
    /// </summary>
    [Fact]
    public void WithoutSpareLengthTheCableIsStraight()
    {
        s.staticCable.sagFactor = 0f;
        s.Frames(1);
        var lr = s.staticCable.GetComponent<LineRenderer>();
        Assert.Equal(1f, lr.GetPosition(64).y, 3);
    }

    /// <summary>
    /// A CableRope without anchors and a CableRopeRandomizeAndGround without its rope each log an
    /// error and are disabled within one frame.
    /// </summary>
    [Fact]
    public void MissingAnchorsOrCableDisableWithError()
    {
        var go = new GameObject("Loose");
        var rope = go.AddComponent<CableRope>();
        var life = go.AddComponent<CableRopeRandomizeAndGround>();
        s.Frames(1);
        Assert.True(Logged("Error: [CableRope] Bitte startAnchor und endAnchor zuweisen."));
        Assert.True(Logged("Error: [CableRopeRandomizeAndGround] Bitte dein CableRope-Component zuweisen."));
        Assert.False(rope.enabled || life.enabled);
    }

    /// <summary>
    /// The mask 1 &lt;&lt; 8 has only bit 8 set, so after a rebuild every segment collider is on
    /// layer 8.
    /// </summary>
    [Fact]
    public void CableLifePutsSegmentsOnItsCollisionLayer()
    {
        s.cableLife.collisionLayers = 1 << 8;
        s.physicsCable.BuildCable();
        s.Frames(1);
        Assert.All(s.physicsCable.GetComponentsInChildren<CapsuleCollider>(), c => Assert.Equal(8, c.gameObject.layer));
    }
}

public class QuitRuleTests : SceneTest
{
    /// <summary>
    /// With alsoQuitOnEscape off, Escape does not raise Application.quitting. The handler is
    /// removed before the assertion, so a failed check cannot leave it attached.
    /// </summary>
    [Fact]
    public void EscapeQuitsOnlyWhenEnabled()
    {
        int quits = 0;
        System.Action onQuit = () => quits++;
        Application.quitting += onQuit;
        s.quit.alsoQuitOnEscape = false;
        s.Key(KeyCode.Escape);
        Application.quitting -= onQuit;
        Assert.Equal(0, quits);
    }
}
