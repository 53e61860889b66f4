// Der Start: übernimmt den Teil des Unity-Hosts. Baut die Szene, liest Befehle (einer pro Zeile) von der
// Standardeingabe, gibt sie als Eingabe bei 60 Frames pro Sekunde ein und zeigt danach, was ein Spieler sähe.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

// Builds the scene once and prints its state, then takes each line of standard input as one
// command and prints the state again. The first word of the line picks which scene method to call.
// The shared quit flag is set from the Application.quitting event and is checked before each read
// and before each printout, so a command that ends the application finishes its call but shows
// nothing more.
const string Usage = "usage: click X Y | tap X Y | drag X1 Y1 X2 Y2 | button NAME | key NAME | focus on|off | wait SECONDS";

var scene = Scene.Build();
bool quit = false;
Application.quitting += () => quit = true;
Show();

string line;
while (!quit && (line = Console.ReadLine()) != null)
{
    var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // A line made only of spaces splits into nothing and is skipped without being echoed.
    if (a.Length == 0) continue;
    Console.WriteLine("> " + line.Trim());
    // The invariant culture makes "0.5" parse the same under any locale. An index past the given
    // arguments throws IndexOutOfRangeException, which the catch below turns into the usage line.
    float N(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
    try
    {
        switch (a[0])
        {
            case "click": scene.Click(new Vector2(N(1), N(2))); break;
            case "tap": scene.Tap(new Vector2(N(1), N(2))); break;
            case "drag": scene.Drag(new Vector2(N(1), N(2)), new Vector2(N(3), N(4))); break;
            case "button": if (!scene.Button(a[1])) Console.WriteLine($"button {a[1]}: not visible or not interactable"); break;
            case "key": scene.Key(Enum.Parse<KeyCode>(a[1], true)); break;
            // Any second word other than exactly "on" sends focus false.
            case "focus": StandIn.SetFocus(a[1] == "on"); break;
            case "wait": scene.Wait(N(1)); break;
            default: Console.WriteLine(Usage); continue;
        }
    }
    catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
    {
        Console.WriteLine(Usage);
        continue;
    }
    if (!quit) Show();
}

void Show()
{
    string F(float f) => f.ToString("0.0", CultureInfo.InvariantCulture);
    var t = scene.cam.transform;
    Console.WriteLine($"| camera {t.position} rot {t.rotation.eulerAngles} fov {F(scene.cam.fieldOfView)} viewport {scene.cam.rect}");
    Console.WriteLine($"| input blocked: {DoorCameraViewController.IsInputBlocked}");
    // eulerAngles.x lies in 0..360, so angles above 180 are shown as negative: 350 prints as
    // -10.0.
    float angle = scene.hatch.transform.localRotation.eulerAngles.x;
    Console.WriteLine($"| doors: LeftDoor {(scene.leftDoor.IsOpen ? "open" : "closed")} {scene.leftDoor.transform.position}, " +
        $"RightDoor {(scene.rightDoor.IsOpen ? "open" : "closed")} {scene.rightDoor.transform.position}, " +
        $"Hatch {(scene.hatch.IsOpen ? "open" : "closed")} angle {F(angle > 180f ? angle - 360f : angle)}");
    Console.WriteLine($"| ui: {string.Join(", ", scene.VisibleUI())}");
    Console.WriteLine($"| frames: vSync {QualitySettings.vSyncCount}, target {Application.targetFrameRate} fps, render interval {OnDemandRendering.renderFrameInterval}");
    Console.WriteLine("| cables: " + string.Join(", ", new[] { scene.staticCable, scene.physicsCable }.Select(c =>
    {
        var lr = c.GetComponent<LineRenderer>();
        float low = Enumerable.Range(0, lr.positionCount).Min(i => lr.GetPosition(i).y);
        return $"{c.name} {lr.positionCount} points, lowest y {low.ToString("0.00", CultureInfo.InvariantCulture)}";
    })));
}
