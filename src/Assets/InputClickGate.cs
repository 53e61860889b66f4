using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Globale Pro-Frame-Gate, damit ein einzelner Klick pro Frame nur von EINEM
/// System verarbeitet wird (verhindert Doppel-Toggles / zwei States in einem Frame).
///
/// Verwendung:
/// if (InputClickGate.TryLockThisFrame("doors")) { /* verarbeiten */ }
///
/// Kanäle sind frei wählbar (z. B. "doors", "cameraMove", "ui"), Standard = "default".
/// </summary>
public static class InputClickGate
{
    static readonly Dictionary<string, int> _channelFrames = new Dictionary<string,int>();

    public static bool TryLockThisFrame(string channel = "default")
    {
        int f = Time.frameCount;
        if (_channelFrames.TryGetValue(channel, out int lastFrame))
        {
            if (lastFrame == f)
                return false;
            _channelFrames[channel] = f;
            return true;
        }

        _channelFrames[channel] = f;
        return true;
    }
}
