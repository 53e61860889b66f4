using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DoorTests : IDisposable
{
    public void Dispose() => StandIn.Reset();

    static void Frames(int n) { for (int i = 0; i < n; i++) StandIn.Step(); }

    [Fact]
    public void Job02_SlidingDoorOpensOverDurationAndCloses()
    {
        var car = new GameObject("Car");
        var go = new GameObject("LeftDoor");
        go.transform.SetParent(car.transform);
        go.transform.localPosition = new Vector3(-0.9f, 0.8f, 0f);
        var door = go.AddComponent<SlidingDoorController>();
        Frames(1);
        door.Open();
        Frames(20);
        Vector3 mid = go.transform.localPosition;
        Frames(30); // 0,7 s bei 60 fps
        Assert.True(door.IsOpen);
        // geöffnet: 1 m seitlich (links: -x), 10 m zurückgeglitten (localBack * slideDistance = +z)
        Assert.Equal(new Vector3(-1.9f, 0.8f, 10f), go.transform.localPosition);
        Assert.NotEqual(mid, go.transform.localPosition);
        door.Close();
        Frames(45);
        Assert.Equal(new Vector3(-0.9f, 0.8f, 0f), go.transform.localPosition);
    }
}
