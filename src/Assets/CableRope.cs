/*
 * Draws a cable between two anchors with a LineRenderer. It either computes a sagging curve each
 * frame or builds a chain of capsule rigidbodies linked by ConfigurableJoints. BuildCable needs
 * both anchors assigned: it sets up the renderer and, in physics mode, creates the segments under
 * a child root, hanging the first from the start anchor and tying the last to the end anchor as
 * well. LateUpdate then renders either the static curve or the anchor and segment positions
 * through the shared Catmull-Rom helper. The effective length, the exit directions and the lead
 * terms shape both the spawn positions and the static curve in the same way.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// CableRope
/// - Determinierter Aufbau mit Joints (Ragdoll-Kette).
/// - Durchhang steuerbar (langes Kabel). Keine Impulse/Kräfte beim Initialisieren.
/// - ENDE ist frei: keine Kollisions-Ignores zwischen benachbarten Segmenten, keine extra Filterfelder.
/// - Start bleibt am Startanker.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class CableRope : MonoBehaviour
{
    // ------------------------------------------------------------
    // Modus
    // ------------------------------------------------------------
    [Header("Mode")]
    [Tooltip("Wenn aus, wird nur eine statische Kurve gerendert (keine Physik/keine Bewegung). Wenn an, wird eine Ragdoll-Kette mit Joints erstellt.")]
    public bool simulatePhysics = false;

    /// <summary>
    /// Start builds only when this is true and segmentsRoot is still null, so a spawner that
    /// already ran a physics build does not get a second chain.
    /// </summary>
    [Header("Lifecycle")]
    [Tooltip("Wenn true, baut das Cable in Start() automatisch. Spawner können dies auf false setzen und BuildCable() manuell aufrufen, um doppelten Aufbau zu vermeiden.")]
    public bool autoBuildOnStart = true;

    // ------------------------------------------------------------
    // Richtungen (Nachvorne-Auslassrichtungen)
    // ------------------------------------------------------------
    [Header("Direction (Exit Tangents)")]
    [Tooltip("Optional: Transform, dessen Forward als Auslassrichtung am Start verwendet wird. Wenn leer, wird Richtung grob zum Ziel (horizontal) geschätzt.")]
    public Transform startDirectionRef;

    [Tooltip("Optional: Transform, dessen Forward als Auslassrichtung am Ende verwendet wird.")]
    public Transform endDirectionRef;

    [Tooltip("Richtungen auf Bodenebene projizieren (horizontal).")]
    public bool horizontalizeDirections = true;

    /// <summary>
    /// The lead length is both an offset in metres along the exit direction and, divided by the
    /// anchor distance, the fraction of the curve it reaches; 0.1 over 2 m affects t below 0.05.
    /// </summary>
    [Tooltip("Länge der Anfangsführung vom Start in Metern (beeinflusst nur die Form).")]
    public float leadLengthStart = 0.1f;

    [Tooltip("Länge der Endführung in Metern (beeinflusst nur die Form).")]
    public float leadLengthEnd = 0.1f;

    // ------------------------------------------------------------
    // Geometrie / Durchhang
    // ------------------------------------------------------------
    [Tooltip("Erzwingt, dass die Kabellänge nie kürzer als der aktuelle Abstand der Anker ist.")]
    public bool clampToMinDistance = true;

    [Header("Geometry")]
    [Tooltip("Gesamtlänge des Kabels in Metern (großzügig, damit es durchhängen kann).")]
    public float cableLength = 4.0f;

    /// <summary>
    /// Sag comes only from spare length beyond the anchor distance: the static curve sinks its
    /// midpoint by (length - distance) * sagFactor, while physics spawn positions use half of that.
    /// </summary>
    [Tooltip("Skalierung des Durchhangs in statischem Modus (0 = kein Durchhang). Beeinflusst nur die Optik.")]
    [Range(0f, 2f)]
    public float sagFactor = 0.35f;

    [Tooltip("Sichtbarer Radius (nur Rendering). Physik-Radius über colliderRadius.")]
    public float visualRadius = 0.02f;

    // ------------------------------------------------------------
    // Segmentierung
    // ------------------------------------------------------------
    [Header("Segments")]
    [Tooltip("Mehr Segmente = glatter, aber teurer.")]
    public int segmentCount = 24;

    [Tooltip("Collider-Radius der kleinen Kapseln.")]
    public float colliderRadius = 0.015f;

    [Tooltip("Masse je Segment (macht 'Schwere').")]
    public float segmentMass = 0.05f;

    // ------------------------------------------------------------
    // Joints (physische Bewegung zwischen Segmenten)
    // ------------------------------------------------------------
    [Header("Joints")]
    [Tooltip("Widerstand gegen Längenänderung.")]
    public float linearSpring = 600f;

    public float linearDamping = 40f;

    [Tooltip("Biege-/Drehfeder.")]
    public float angularSpring = 30f;

    public float angularDamping = 5f;

    [Tooltip("Max. Winkelabweichung pro Gelenk (Grad).")]
    public float angularLimit = 25f;

    // ------------------------------------------------------------
    // Solver & Kollision (keine Extra-Ignores!)
    // ------------------------------------------------------------
    [Header("Solver & Collision")]
    public int solverIterationCount = 12;

    public int solverVelocityIterationCount = 12;

    /// <summary>
    /// Segments are put on the lowest set layer of this mask only, so the default ~0 puts them on
    /// layer 0.
    /// </summary>
    public LayerMask collisionLayers = ~0;

    // ------------------------------------------------------------
    // Rendering
    // ------------------------------------------------------------
    [Header("Rendering")]
    [Tooltip("Wie viele Punkte der LineRenderer ausgibt (inkl. Glättung).")]
    public int renderPoints = 128;

    [Tooltip("Glättungsstärke: 0 = aus, 1 = sehr glatt.")]
    [Range(0f, 1f)]
    public float smoothness = 0.5f;

    public PhysicMaterial cablePhysicMaterial;

    [Tooltip("UV-Kachelung pro Meter.")]
    public float uvTilesPerMeter = 10f;

    // ------------------------------------------------------------
    // Debug / Anker
    // ------------------------------------------------------------
    [Header("Anchors")]
    public Transform startAnchor;
    public Transform endAnchor;

    [Header("Debug")]
    public bool showGizmos = false;

    // ------------------------------------------------------------
    // intern
    // ------------------------------------------------------------
    private readonly List<Transform> segmentTransforms = new List<Transform>();
    /// <summary>
    /// Both lists are filled in build order, index 0 nearest the start anchor; LateUpdate reads the
    /// transforms in that order as spline control points.
    /// </summary>
    private readonly List<Rigidbody> segmentBodies = new List<Rigidbody>();
    private LineRenderer lr;
    /// <summary>
    /// Stays null in static mode and until a physics build, which is how Start tells whether a
    /// chain already exists.
    /// </summary>
    private Transform segmentsRoot;

    // ------------------------------------------------------------
    // Unity-Flow
    // ------------------------------------------------------------
    private void Reset()
    {
        // Reset runs in the editor when the component is added or reset, so these renderer
        // defaults are applied there and not at runtime; the width is the diameter, twice
        // visualRadius.
        lr = GetComponent<LineRenderer>();
        lr.alignment = LineAlignment.View;
        lr.numCornerVertices = 4;
        lr.numCapVertices = 2;
        lr.textureMode = LineTextureMode.Tile;
        lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        lr.receiveShadows = true;
        lr.widthMultiplier = visualRadius * 2f;
    }

    private void Awake()
    {
        // Cached once because BuildCable, LateUpdate, UpdateTiling and OnValidate all use lr
        // without fetching it again.
        lr = GetComponent<LineRenderer>();
    }

    private void Start()
    {
        if (autoBuildOnStart && segmentsRoot == null)
        {
            BuildCable();
        }
    }

    // öffentlich, damit eventuelle Spawner den Aufbau kontrolliert anstoßen können
    public void BuildCable()
    {
        // Destroy only takes effect at the end of the frame, but clearing the lists right away
        // means LateUpdate reads only the new segments.
        if (segmentsRoot != null) Destroy(segmentsRoot.gameObject);
        segmentTransforms.Clear();
        segmentBodies.Clear();

        if (!startAnchor || !endAnchor)
        {
            Debug.LogError("[CableRope] Bitte startAnchor und endAnchor zuweisen.");
            // Disabling the component stops LateUpdate, so nothing is drawn until the anchors are
            // set and the component is enabled again.
            enabled = false;
            return;
        }

        // Static mode creates no objects; LateUpdate recomputes the curve from the current anchor
        // positions every frame, so moving an anchor reshapes it.
        if (!simulatePhysics)
        {
            // ---- STATISCHER MODUS ----
            lr.positionCount = renderPoints;
            lr.widthMultiplier = visualRadius * 2f;
            UpdateTiling();
            return;
        }

        // ---- DYNAMISCHER MODUS ----
        segmentsRoot = new GameObject("CableSegments").transform;
        // With worldPositionStays false the root sits at this object's origin; segments are
        // parented later with world positions kept.
        segmentsRoot.SetParent(transform, false);

        Vector3 start = startAnchor.position;
        Vector3 end   = endAnchor.position;
        float distance = Vector3.Distance(start, end);
        // eff is at least distance when clamping is on. Example: eff 4, distance 2, sagFactor 0.35
        // gives sagAmt (4 - 2) * 0.35 * 0.5 = 0.35 m, the drop at the midpoint where sin(t * pi)
        // is 1.
        float eff = GetEffectiveLength();

        // mittiger Durchhang für die Spawn-Kurve
        float sagAmt = Mathf.Max(0f, (eff - distance)) * Mathf.Clamp(sagFactor, 0f, 2f) * 0.5f;

        // gewünschte Ein-/Austrittsrichtungen
        Vector3 outStart = GetStartOutDir(start, end);
        Vector3 outEnd   = GetEndOutDir(start, end);

        // Einfluss der Leaders als Prozentsatz der Gesamtdistanz
        float leadStartFrac = distance > 1e-4f ? Mathf.Clamp01(leadLengthStart / distance) : 0f;
        // When the anchors nearly coincide, both fractions become 0, which switches the lead terms
        // off and avoids dividing by the distance.
        float leadEndFrac   = distance > 1e-4f ? Mathf.Clamp01(leadLengthEnd   / distance) : 0f;

        Rigidbody prevRB = null;

        for (int i = 0; i < segmentCount; ++i)
        {
            // t runs from 1/(n+1) to n/(n+1), so no segment sits on an anchor; with 24 segments it
            // goes from 0.04 to 0.96 in steps of 0.04.
            float t = (i + 1) / (float)(segmentCount + 1);

            // Grundkurve: Lerp + (leichtes) Sag
            Vector3 p = Vector3.Lerp(start, end, t) + Vector3.down * Mathf.Sin(t * Mathf.PI) * sagAmt;

            // starker Einfluss nahe Start in Richtung outStart
            if (leadStartFrac > 0f)
            {
                // wS falls linearly from 1 at t = 0 to 0 at t = leadStartFrac. With leadStartFrac
                // 0.05 only the first segment (t 0.04) moves, by 0.1 * 0.2 = 0.02 m along
                // outStart.
                float wS = 1f - Mathf.Clamp01(t / leadStartFrac);
                p += outStart * (leadLengthStart * wS);
            }

            // starker Einfluss nahe Ende in Richtung outEnd (rückwärts lenken)
            if (leadEndFrac > 0f)
            {
                float fromEnd = 1f - t;
                // This mirrors the start lead, measured from the end. The offset goes along
                // -outEnd, which by default points from the start toward the end.
                float wE = 1f - Mathf.Clamp01(fromEnd / leadEndFrac);
                p += (-outEnd) * (leadLengthEnd * wE);
            }

            // --- GameObject ---
            var seg = new GameObject($"seg_{i:D2}");
            seg.layer = LayerMaskToLayer(collisionLayers);
            seg.transform.position = p;
            // Every segment gets the same orientation: the capsule Z axis lies along the straight
            // start-to-end line, whatever the sag or lead offsets.
            seg.transform.rotation = Quaternion.LookRotation(end - start, Vector3.up); // Kapsel (Z) entlang des Kabels
            seg.transform.SetParent(segmentsRoot, true);

            // Collider
            var col = seg.AddComponent<CapsuleCollider>();
            col.radius = colliderRadius;
            // Capsule height is 90% of one segment's share of the effective length: eff 4 with 24
            // segments gives 4 / 25 = 0.16, so the height is 0.144. The 0.001 floor keeps it
            // positive.
            col.height = Mathf.Max(0.001f, (eff / (segmentCount + 1)) * 0.9f);
            col.direction = 2; // Z
            if (cablePhysicMaterial) col.material = cablePhysicMaterial;

            // Rigidbody
            var rb = seg.AddComponent<Rigidbody>();
            rb.mass = segmentMass;
            // Interpolation smooths rendered positions between physics steps. ContinuousDynamic
            // reduces the chance of the thin capsules passing through colliders at speed.
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            rb.solverIterations = solverIterationCount;
            rb.solverVelocityIterations = solverVelocityIterationCount;
            rb.angularDrag = 0.2f;

            // Joint: nächstes Segment mit vorherigem verbinden
            var joint = seg.AddComponent<ConfigurableJoint>();
            // With automatic anchor setup off and both anchors at zero, each joint connects the
            // centre of this segment to the centre of its connected body.
            joint.autoConfigureConnectedAnchor = false;
            joint.anchor = Vector3.zero;
            joint.connectedAnchor = Vector3.zero;
            // The first segment hangs from the start anchor's Rigidbody, which is forced kinematic
            // so the joint cannot pull the anchor.
            if (i == 0)
            {
                // erstes Segment an statischen Start-Empty hängen
                joint.connectedBody = GetOrAddKinematicBody(startAnchor.gameObject);
            }
            else
            {
                joint.connectedBody = prevRB;
            }

            // Linear-Federung (Feder zwischen Rigidbodies stabilisiert)
            var linear = new SoftJointLimitSpring { spring = linearSpring, damper = linearDamping };
            joint.linearLimitSpring = linear;
            joint.xMotion = joint.yMotion = joint.zMotion = ConfigurableJointMotion.Limited;
            // The linear limit equals one segment's share of eff. Centres can move up to eff/(n+1)
            // apart (0.16 m in the example) before the spring and damper push back.
            joint.linearLimit = new SoftJointLimit { limit = eff / (segmentCount + 1) };

            // kleine Winkellimits (Biegen)
            joint.angularXMotion = joint.angularYMotion = joint.angularZMotion = ConfigurableJointMotion.Limited;
            var angSpring = new SoftJointLimitSpring { spring = angularSpring, damper = angularDamping };
            joint.angularXLimitSpring = angSpring;
            joint.angularYZLimitSpring = angSpring;
            // Rotation about X is limited to plus or minus angularLimit, and swing about Y and Z
            // to angularLimit; all share one spring and damper.
            joint.lowAngularXLimit  = new SoftJointLimit { limit = -angularLimit };
            joint.highAngularXLimit = new SoftJointLimit { limit =  angularLimit };
            joint.angularYLimit     = new SoftJointLimit { limit =  angularLimit };
            joint.angularZLimit     = new SoftJointLimit { limit =  angularLimit };

            // prevRB carries this body into the next pass, so segment i+1 is joined to segment i.
            prevRB = rb;
            segmentTransforms.Add(seg.transform);
            segmentBodies.Add(rb);
        }

        // letztes Segment zusätzlich an End-Anker hängen (sein Gelenk zum Vorgänger bleibt)
        if (segmentBodies.Count > 0)
        {
            // The last segment gets a second joint to the end anchor's kinematic body, copying the
            // linear limit and spring. Its angular motions are not set here, so they keep the
            // component defaults.
            var prevJoint = segmentBodies[segmentBodies.Count - 1].GetComponent<ConfigurableJoint>();
            var last = prevJoint.gameObject.AddComponent<ConfigurableJoint>();
            last.autoConfigureConnectedAnchor = false;
            last.anchor = last.connectedAnchor = Vector3.zero;
            last.xMotion = last.yMotion = last.zMotion = ConfigurableJointMotion.Limited;
            last.linearLimitSpring = prevJoint.linearLimitSpring;
            last.linearLimit = prevJoint.linearLimit;
            last.connectedBody = GetOrAddKinematicBody(endAnchor.gameObject);
        }

        // KEINE Extra-Ignores: Kollisionen an beiden Enden erlaubt
        // KEINE Impulse/Kräfte beim Init

        lr.positionCount = renderPoints;
        // The renderer setup is the same in both modes. OnValidate keeps renderPoints at least
        // equal to the number of control points in physics mode.
        lr.widthMultiplier = visualRadius * 2f;
        UpdateTiling();
    }

    private void LateUpdate()
    {
        // Anchors can be destroyed at runtime, and without both there is no curve to draw.
        if (!startAnchor || !endAnchor) return;

        if (!simulatePhysics)
        {
            // Statische Kurve
            Vector3[] pts = ComputeStaticCurvePoints(startAnchor.position, endAnchor.position, renderPoints);
            lr.positionCount = pts.Length;
            lr.SetPositions(pts);
            return;
        }

        // Covers physics mode before a build, or after a build that stopped early.
        if (segmentTransforms.Count == 0) return;

        // Stützpunkte: Start + Segmente + Ende
        Vector3[] cps = new Vector3[segmentTransforms.Count + 2];
        // The control points are the start anchor, each segment centre in order, then the end
        // anchor. The line therefore touches both anchors even though no segment sits on them.
        cps[0] = startAnchor.position;
        for (int i = 0; i < segmentTransforms.Count; ++i) cps[i + 1] = segmentTransforms[i].position;
        cps[cps.Length - 1] = endAnchor.position;

        Vector3[] smooth = CatmullRomSpline(cps, renderPoints, smoothness);
        lr.positionCount = smooth.Length;
        lr.SetPositions(smooth);
    }

    private void UpdateTiling()
    {
        if (lr.sharedMaterial)
        {
            // The X scale is tiles per metre times length. Physics mode uses cableLength even when
            // the effective length is clamped larger, and static mode uses the effective length;
            // 10 tiles on 4 m gives 40. Because sharedMaterial is changed, every renderer using
            // that material gets this scale.
            float len = Mathf.Max(0.01f, simulatePhysics ? cableLength : GetEffectiveLength());
            lr.sharedMaterial.mainTextureScale = new Vector2(uvTilesPerMeter * len, 1f);
        }
    }

    // Gibt die effektive Gesamtlänge (gesperrt auf MinDistance wenn aktiviert)
    private float GetEffectiveLength()
    {
        // Without both anchors there is no distance to clamp against, so the raw cableLength is
        // returned.
        if (!startAnchor || !endAnchor) return cableLength;

        float dist = Vector3.Distance(startAnchor.position, endAnchor.position);
        if (clampToMinDistance)
        {
            // Example: cableLength 4 with anchors 5 m apart returns 5, which makes every sag term
            // 0 and draws the cable taut.
            return Mathf.Max(cableLength, dist);
        }
        return cableLength;
    }

    // Erzeugt eine (leichte) Sag-Kurve mit gleicher Führung wie in der Simulation
    private Vector3[] ComputeStaticCurvePoints(Vector3 start, Vector3 end, int samples)
    {
        // Two samples is the minimum that still lets the first and last points be pinned to the
        // anchors.
        samples = Mathf.Max(2, samples);
        var pts = new Vector3[samples];
        float dist = Vector3.Distance(start, end);
        float lenEff = GetEffectiveLength();

        // gleiche Semantik: nur zusätzliches Kabel erzeugt Durchhang
        float sagAmt = Mathf.Max(0f, (lenEff - dist)) * Mathf.Clamp(sagFactor, 0f, 2f);
        Vector3 outStart = GetStartOutDir(start, end);
        Vector3 outEnd   = GetEndOutDir(start, end);

        float leadStartFrac = dist > 1e-4f ? Mathf.Clamp01(leadLengthStart / dist) : 0f;
        float leadEndFrac   = dist > 1e-4f ? Mathf.Clamp01(leadLengthEnd   / dist) : 0f;

        for (int i = 0; i < samples; ++i)
        {
            // t runs from 0 to 1 inclusive, so sample 0 is at the start and the last sample is at
            // the end.
            float t = samples == 1 ? 0f : (i / (float)(samples - 1));
            Vector3 p = Vector3.Lerp(start, end, t);
            p += Vector3.down * Mathf.Sin(t * Mathf.PI) * sagAmt;

            if (leadStartFrac > 0f)
            {
                float wS = 1f - Mathf.Clamp01(t / leadStartFrac);
                p += outStart * (leadLengthStart * wS);
            }
            if (leadEndFrac > 0f)
            {
                float fromEnd = 1f - t;
                float wE = 1f - Mathf.Clamp01(fromEnd / leadEndFrac);
                p += (-outEnd) * (leadLengthEnd * wE);
            }

            pts[i] = p;
        }

        // Pinning the ends drops the lead offsets, which are at full strength exactly at t = 0 and
        // t = 1.
        pts[0] = start;
        pts[pts.Length - 1] = end;

        // optional glätten
        if (smoothness > 0.0001f)
        {
            // Smoothing uses half the smoothness and resamples the curve with the same number of
            // points; the ends are set to the anchors again afterwards.
            pts = CatmullRomSpline(pts, samples, smoothness * 0.5f);
            pts[0] = start;
            pts[pts.Length - 1] = end;
        }

        return pts;
    }

    private Vector3 GetStartOutDir(Vector3 start, Vector3 end)
    {
        Vector3 d;
        if (startDirectionRef)
        {
            // The reference's forward replaces the default direction toward the other anchor.
            d = startDirectionRef.forward;
        }
        else
        {
            d = (end - start);
        }

        if (horizontalizeDirections) d = Vector3.ProjectOnPlane(d, Vector3.up);

        // If the anchors are stacked vertically, the horizontal projection of the direction
        // between them is nearly zero. It then falls under 1e-6 and transform.right is used.
        if (d.sqrMagnitude < 1e-6f)
            d = transform.right; // letzter Fallback

        return d.normalized;
    }

    private Vector3 GetEndOutDir(Vector3 start, Vector3 end)
    {
        Vector3 d;
        if (endDirectionRef)
        {
            d = endDirectionRef.forward;
        }
        else
        {
            // By default the end direction points from the end back toward the start; the curve
            // code uses it negated.
            d = (start - end);
        }

        if (horizontalizeDirections) d = Vector3.ProjectOnPlane(d, Vector3.up);

        // Same fallback as the start direction, but mirrored to -transform.right.
        if (d.sqrMagnitude < 1e-6f)
            d = -transform.right; // letzter Fallback

        return d.normalized;
    }

    // ------------- Helpers ---------------
    private static Rigidbody GetOrAddKinematicBody(GameObject go)
    {
        var rb = go.GetComponent<Rigidbody>();
        if (!rb) rb = go.AddComponent<Rigidbody>();
        // An existing Rigidbody on the anchor is reused and set kinematic, so the anchor follows
        // its transform rather than joint forces.
        rb.isKinematic = true;
        return rb;
    }

    private static int LayerMaskToLayer(LayerMask m)
    {
        // Returns the index of the lowest set bit: a mask with layers 3 and 8 gives 3, and an
        // empty mask gives 0.
        int v = m.value;
        for (int i = 0; i < 32; ++i)
            if ((v & (1 << i)) != 0) return i;
        return 0;
    }

    // Catmull-Rom mit Glättung t∈[0..1] (0=Polyline, 1=glatt)
    private static Vector3[] CatmullRomSpline(IList<Vector3> points, int samples, float tSmooth)
    {
        if (points.Count < 2) return new[] { points[0] };
        tSmooth = Mathf.Clamp01(tSmooth);

        // Below this threshold the result is a plain polyline resampled at evenly spaced
        // parameters.
        if (tSmooth <= 0.0001f)
        {
            var lin = new Vector3[samples];
            for (int i = 0; i < samples; ++i)
            {
                // t maps the sample index onto the control-point range. With 128 samples and 26
                // points, sample 127 gives t = 25; seg is clamped to 24, so u = 1 and the sample
                // lands on the final point.
                float t = i / (samples - 1f) * (points.Count - 1);
                int u = Mathf.Clamp(Mathf.FloorToInt(t), 0, points.Count - 2);
                float f = t - u;
                lin[i] = Vector3.Lerp(points[u], points[u + 1], f);
            }
            return lin;
        }

        var result = new Vector3[samples];
        for (int i = 0; i < samples; ++i)
        {
            float t = i / (samples - 1f) * (points.Count - 1);
            int seg = Mathf.Clamp(Mathf.FloorToInt(t), 0, points.Count - 2);
            // Neighbour indices are clamped at the ends, so the first and last spans reuse their
            // end point as the outer control point.
            int p0 = Mathf.Clamp(seg - 1, 0, points.Count - 1);
            int p1 = seg;
            int p2 = Mathf.Clamp(seg + 1, 0, points.Count - 1);
            int p3 = Mathf.Clamp(seg + 2, 0, points.Count - 1);

            float u = t - seg;
            Vector3 a = points[p0], b = points[p1], c = points[p2], d = points[p3];

            // This is the uniform Catmull-Rom form: at u = 0 it yields b and at u = 1 it yields c,
            // so the curve passes through every control point.
            Vector3 cat = 0.5f * ((2f * b) + (-a + c) * u + (2f * a - 5f * b + 4f * c - d) * u * u +
                                  (-a + 3f * b - 3f * c + d) * u * u * u);

            Vector3 lin = Vector3.Lerp(b, c, u);
            // tSmooth blends the straight span with the spline; 0.5 lies halfway between polyline
            // and curve.
            result[i] = Vector3.Lerp(lin, cat, tSmooth);
        }
        return result;
    }

    // Gizmos / Validierung
    private void OnValidate()
    {
        // These floors keep segment spacing, capsule height and line width positive.
        cableLength = Mathf.Max(0.1f, cableLength);
        segmentCount = Mathf.Clamp(segmentCount, 4, 256);
        // In physics mode, renderPoints stays at least segmentCount + 2, the number of spline
        // control points; with 24 segments that is 26.
        int minPoints = simulatePhysics ? (segmentCount + 2) : 2;
        renderPoints = Mathf.Clamp(renderPoints, minPoints, 2048);
        visualRadius = Mathf.Max(0.001f, visualRadius);
        colliderRadius = Mathf.Max(0.001f, colliderRadius);
        // lr is set only by Reset or Awake, so edits made before either has run skip the renderer
        // update.
        if (lr)
        {
            lr.widthMultiplier = visualRadius * 2f;
            UpdateTiling();
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (!showGizmos) return;
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, 0.05f);
        if (startAnchor) Gizmos.DrawSphere(startAnchor.position, 0.01f);
        if (endAnchor) Gizmos.DrawSphere(endAnchor.position, 0.01f);

        // Pfeile nur zur Visualisierung der Ausrichtung
        if (startAnchor)
        {
            Gizmos.color = Color.cyan;
            Vector3 s = startAnchor.position;
            // Without an end anchor, the start is passed as its own end. The arrow then uses
            // startDirectionRef or falls back to transform.right.
            Vector3 d = GetStartOutDir(s, endAnchor ? endAnchor.position : s);
            // The arrow is as long as the lead length, but at least 0.05 so short leads stay
            // visible.
            Gizmos.DrawLine(s, s + d * Mathf.Max(0.05f, leadLengthStart));
        }
        if (endAnchor)
        {
            Gizmos.color = Color.magenta;
            Vector3 e = endAnchor.position;
            Vector3 d = GetEndOutDir(startAnchor ? startAnchor.position : e, e);
            Gizmos.DrawLine(e, e + d * Mathf.Max(0.05f, leadLengthEnd));
        }
    }
}
