/*
 * Adds motion to a jointed cable chain. At Start it gathers the non-kinematic Rigidbodies under
 * the referenced component's transform, tunes their solver settings, turns off collisions between
 * consecutive capsules and moves the capsules to one layer. Two physics steps later each body is
 * jittered horizontally and then given a one-time impulse. From the first physics step onward,
 * every FixedUpdate adds extra gravity and horizontal Perlin-noise forces, and gathers the bodies
 * again when none of the tracked ones remain. The scatter only affects bodies found at Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Zufällige Startbewegung für ein bewegliches Kabel:
/// - Zerstreut die Segmente per initialem Impuls (einmalig beim Start)
/// - Fügt permanent kleines, organisches 'Wiggling' hinzu
/// - Sorgt für saubere Kollisionen mit dem Boden (Mesh/Plane)
/// - Ignoriert Kollisionen der direkten Nachbarsegmente (stabil)
/// </summary>
public class CableRopeRandomizeAndGround : MonoBehaviour
{
    [Header("Initial Scatter (einmal beim Start)")]
    [Tooltip("Seitlicher Zufallsimpuls pro Segment (Impulse).")]
    public float initialLateralImpulse = 0.05f;

    [Tooltip("Zusätzlicher Abwärtsimpuls, damit es schneller auf dem Boden liegt.")]
    public float initialDownImpulse = 0.03f;

    [Tooltip("Maximaler zufälliger Start-Versatz (nur horizontal), bevor Impulse gesetzt werden.")]
    public float initialHorizontalJitter = 0.03f;

    [Header("Sanftes, dauerhaftes „Leben“")]
    [Tooltip("Kleine Perlin-Kräfte, damit das Kabel minimal unregelmäßig bleibt.")]
    public float perlinForce = 0.08f;

    [Tooltip("Wie schnell sich das Rauschen ändert.")]
    public float perlinFrequency = 0.35f;

    [Tooltip("Skalierung über die Segment-Indexe (‚Wellenlänge‘ entlang des Kabels).")]
    public float perlinSpatialScale = 0.35f;

    [Header("Boden & Schwerkraft")]
    [Tooltip("Zusätzliche Schwerkraft (Skalierung), um schneller auf dem Boden zu liegen. 1 = normal.")]
    public float extraGravityMultiplier = 1.0f;

    [Tooltip("Layer, mit denen das Kabel kollidieren soll (Boden einschließen!).")]
    public LayerMask collisionLayers = ~0;

    [Header("Physik-Stabilität")]
    [Tooltip("Solver-Iterationswerte auf den Segment-RBs erhöhen.")]
    public int solverIterations = 14;
    public int solverVelocityIterations = 14;

    [Tooltip("Kollision zwischen direkten Nachbarsegmenten ignorieren (empfohlen).")]
    public bool ignoreNeighborCollisions = true;

    [Header("References")]
    [Tooltip("Dein bestehendes CableRope-Component in der Szene.")]
    public MonoBehaviour cableRope;

    // interne Listen
    private readonly List<Rigidbody> segRBs = new List<Rigidbody>();
    private readonly List<CapsuleCollider> segCols = new List<CapsuleCollider>();
    private Transform segmentsRoot;
    /// <summary>
    /// Set right after the coroutine starts, so the continuous forces begin in the first physics
    /// step, before the scatter has run.
    /// </summary>
    private bool initialized = false;

    // feste Weltachsen für planare Kräfte
    private Vector3 worldRight = Vector3.right;
    /// <summary>
    /// Noise and impulses act along the fixed world X and Z axes, never along the cable itself.
    /// </summary>
    private Vector3 worldForward = Vector3.forward;

    void Start()
    {
        if (!cableRope)
        {
            Debug.LogError("[CableRopeRandomizeAndGround] Bitte dein CableRope-Component zuweisen.");
            enabled = false;
            return;
        }

        CollectSegments();
        ApplyNeighborCollisionIgnores();
        ApplyLayers();

        // Sicher starten: warte 1 Physik-Step, dann pro-Segment Zerstreuung + Impuls
        StartCoroutine(ScatterAndKick());
        initialized = true;
    }

    private IEnumerator ScatterAndKick()
    {
        // The first wait lets one physics step pass before any positions change. The second keeps
        // the MovePosition jitter and the impulses in separate steps.
        yield return new WaitForFixedUpdate();

        // leichte horizontale Verschiebung
        for (int i = 0; i < segRBs.Count; i++)
        {
            var rb = segRBs[i];
            if (!rb) continue;
            Vector3 p = rb.position;

            Vector2 jitter = Random.insideUnitCircle * initialHorizontalJitter;
            Vector3 delta = new Vector3(jitter.x, 0f, jitter.y);
            rb.MovePosition(p + delta);
        }

        yield return new WaitForFixedUpdate();

        // Impulse: seitlich + leicht nach unten (projiziert auf feste Weltachsen)
        worldRight = Vector3.right;
        worldForward = Vector3.forward;

        foreach (var rb in segRBs)
        {
            if (!rb) continue;
            Vector2 dev = Random.insideUnitCircle.normalized; // gleichmäßig verteilte Richtung
            Vector3 lateral = (worldRight * dev.x + worldForward * dev.y).normalized * initialLateralImpulse;
            Vector3 down = Vector3.down * initialDownImpulse;
            // An impulse changes velocity by impulse divided by mass: 0.05 on a 0.05 kg segment
            // gives about 1 m/s sideways.
            rb.AddForce(lateral + down, ForceMode.Impulse);
        }
    }

    private void FixedUpdate()
    {
        if (!initialized) return;

        // Zerstörte Segmente aussortieren
        PruneDestroyed();
        if (segRBs.Count == 0)
        {
            // Wiederanlegen, falls CableRope die Segmente neu erzeugt hat
            CollectSegments();
            ApplyNeighborCollisionIgnores();
            ApplyLayers();
        }
        if (segRBs.Count == 0) return;

        // Kontinuierliches, organisches Rauschen (nur Kurven-Kontur, kein Pathing)
        float time = Time.time * perlinFrequency;
        for (int i = 0; i < segRBs.Count; i++)
        {
            var rb = segRBs[i];
            if (!rb) continue;

            // Schwerkraft beschleunigen (zusätzliches, gewolltes Offset)
            if (extraGravityMultiplier > 0.001f)
            {
                // The added acceleration is gravity times (multiplier - 1): 1 adds nothing and 2
                // doubles gravity. Multipliers at or below 0.001 skip this step.
                rb.AddForce(Physics.gravity * (extraGravityMultiplier - 1f), ForceMode.Acceleration);
            }

            // Neighbouring segments sample nearby noise points (0.35 apart by default), so the
            // forces vary smoothly along the chain. Swapping the arguments gives z a different
            // pattern from x.
            float j = i * perlinSpatialScale;
            // PerlinNoise returns values around 0 to 1, so subtracting 0.5 centres each force
            // component on zero.
            float nx = (Mathf.PerlinNoise(j, time) - 0.5f);
            float nz = (Mathf.PerlinNoise(time, j) - 0.5f);

            Vector3 rnd = (worldRight * nx + worldForward * nz);
            rb.AddForce(rnd * perlinForce, ForceMode.Acceleration);
        }
    }

    private static int LayerMaskToLayer(LayerMask m)
    {
        int v = m.value;
        for (int i = 0; i < 32; ++i)
            if ((v & (1 << i)) != 0) return i;
        // An empty mask returns -1 here, which ApplyLayers treats as leave the layers unchanged.
        return -1;
    }

    private void CollectSegments()
    {
        var root = cableRope?.transform;
        if (!root)
        {
            segRBs.Clear(); segCols.Clear();
            return;
        }
        segmentsRoot = root;

        segRBs.Clear();
        segCols.Clear();

        var rbs = root.GetComponentsInChildren<Rigidbody>();
        foreach (var rb in rbs)
        {
            if (!rb) continue;
            // Kinematic bodies under the root are skipped, so only simulated segments receive
            // forces.
            if (rb.isKinematic) continue; // nur dynamische Segmente

            segRBs.Add(rb);

            var col = rb.GetComponent<CapsuleCollider>();
            if (col) segCols.Add(col);

            // Solver-Stabilität
            rb.solverIterations = solverIterations;
            rb.solverVelocityIterations = solverVelocityIterations;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            rb.interpolation = RigidbodyInterpolation.Interpolate;
        }
    }

    private void ApplyNeighborCollisionIgnores()
    {
        if (!ignoreNeighborCollisions) return;
        if (segCols.Count == 0) return;

        // Consecutive entries of segCols are paired in the order GetComponentsInChildren returned
        // them.
        for (int i = 0; i < segCols.Count - 1; i++)
        {
            var a = segCols[i];
            var b = segCols[i + 1];
            if (!a || !b) continue;
            Physics.IgnoreCollision(a, b, true);
        }
    }

    private void ApplyLayers()
    {
        int layerIndex = LayerMaskToLayer(collisionLayers);
        if (layerIndex < 0) return;
        foreach (var c in segCols)
        {
            if (!c) continue;
            c.gameObject.layer = layerIndex;
        }
        // Boden sollte auch in collisionLayers sein; wir setzen nur das Kabel
    }

    private void PruneDestroyed()
    {
        // Destroyed Unity objects test as false. Walking backwards keeps the remaining indices
        // valid while entries are removed.
        for (int i = segRBs.Count - 1; i >= 0; i--)
        {
            if (!segRBs[i]) segRBs.RemoveAt(i);
        }
        for (int i = segCols.Count - 1; i >= 0; i--)
        {
            if (!segCols[i]) segCols.RemoveAt(i);
        }
    }
}
