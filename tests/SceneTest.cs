/*
 * Base fixture for scene tests: the constructor hooks Unity's log event and builds a fresh scene,
 * and Dispose unhooks it and calls StandIn.Reset, so xUnit's construction and disposal bracket
 * each test. Tests search captured log lines with Logged and collect ClickInfo events raised
 * during an action with Clicks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Jeder Test fährt die Szene des Starts (example/Scene.cs); danach wird alles zerstört.</summary>
public abstract class SceneTest : IDisposable
{
    // Bildschirmpunkte (1080x1920) der klickbaren Objekte aus der Startkamera
    protected static readonly Vector2 LeftDoorPx = new Vector2(366, 1058), RightDoorPx = new Vector2(714, 1058),
        HatchPx = new Vector2(540, 1005), FlowPx = new Vector2(812, 1065), NothingPx = new Vector2(540, 700);

    protected readonly Scene s;
    protected readonly List<string> logs = new List<string>();

    protected SceneTest()
    {
        // Subscribing before Scene.Build also captures messages logged while the scene is being
        // built.
        Application.logMessageReceived += OnLog;
        s = Scene.Build();
    }

    /// <summary>
    /// Plain logs are stored as bare text, while warnings and errors get a type prefix, as in
    /// "Warning: text".
    /// </summary>
    void OnLog(string text, string stack, LogType type) => logs.Add(type == LogType.Log ? text : type + ": " + text);

    public void Dispose()
    {
        // The log event is static, so without this a finished test's handler would keep adding to
        // its old list.
        Application.logMessageReceived -= OnLog;
        StandIn.Reset();
    }

    protected bool Logged(string part) => logs.Any(l => l.Contains(part));

    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

    protected static List<ClickInteractor.ClickInfo> Clicks(Action act)
    {
        var clicks = new List<ClickInteractor.ClickInfo>();
        Action<ClickInteractor.ClickInfo> record = clicks.Add;
        // The finally block detaches the handler even when act throws, so later tests never record
        // into this list.
        ClickInteractor.OnClick += record;
        try { act(); }
        finally { ClickInteractor.OnClick -= record; }
        return clicks;
    }

    protected void OpenLeftDoorView()
    {
        s.Click(LeftDoorPx);
        s.Frames(2);
    }
}
