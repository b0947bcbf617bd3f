/*
 * Builds a tube mesh along a pipeline's connection points, places rings on it, and drives its
 * material. rebuild gathers control points from pipeLine, adding a short stub past each
 * non-intermediate end of an open line, and measures straight-line distances between them. It then
 * sets up the build sweep, smooths the points into a spline, extrudes the mesh, adds end rings and
 * evenly spaced rings, and pushes material properties. Update advances the sweep every frame while
 * it runs; otherwise it refreshes the material on one tick in six. setup must run before the first
 * Update, since both rebuild and updateMaterial read pipeLine.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Splines;


public class PipeSplineBehaviour : MonoBehaviour {
		/// <summary>
		/// Rings spawned by the last rebuild; each rebuild destroys and clears them before spawning
		/// new ones.
		/// </summary>
		List<GameObject> rings = new();
		[System.NonSerialized] public PipeLine pipeLine;
		Mesh mesh;

		public float radius = 0.25f;
		public int sides = 8;
		public int segmentsPerMetre = 12;
		public float cornerOffset = 0.4f;
		public float cornerCpOffset = 0.1f;
		
		MaterialPropertyBlock contentsBlock;
		
		public GameObject ringPrefab;
		public GameObject endRingPrefab;
        
		public float ringsPerMetre = 0.5f;
        
		// Build animation — lets newly-placed pipe sections "fill in" along the line from each connected side.
		[Tooltip("How long the build-in sweep takes to fill a newly-placed section of pipe, in seconds.")]
		public float buildAnimationDuration = 0.5f;

		/// <summary>
		/// Current sweep bounds along the centerline, passed to the shader as _RevealUpTo and
		/// _RevealFrom. Update moves them from the *Start values to the *Target values, and they
		/// sit at Far whenever no sweep is running.
		/// </summary>
		float revealUpTo;
		float revealFrom;
		float revealUpToStart;
		float revealFromStart;
		float revealUpToTarget;
		float revealFromTarget;
		float buildElapsed;
		bool buildAnimating;

		/// <summary>
		/// Sentinel far beyond any pipe length; -Far parks the lower bound before the start.
		/// </summary>
		const float Far = 1e6f;

		/// <summary>
		/// Inclusive indices into pipeLine.points of the newly placed points that the sweep fills
		/// in.
		/// </summary>
		public readonly struct NewPointRange {
			public readonly int firstIndex;
			public readonly int lastIndex;

			public NewPointRange(int firstIndex, int lastIndex) {
				this.firstIndex = firstIndex;
				this.lastIndex = lastIndex;
			}
		}
    
		/// <summary>
		/// Mesh and property block are created once here and reused by every rebuild and material
		/// update.
		/// </summary>
		void Awake() {
			mesh = new Mesh();
			GetComponent<MeshFilter>().mesh = mesh;
			contentsBlock = new MaterialPropertyBlock();
		}
    
    /// <summary>
    /// A null range means the pipe appears at once with no sweep.
    /// </summary>
    public void setup(PipeLine pipeLine, PipeSplineBehaviour.NewPointRange? newPointRange) {
	    this.pipeLine = pipeLine;
	    
	    rebuild(false, newPointRange);
    }
    
    public void rebuild(bool disableRings) {
	    rebuild(disableRings, null);
    }

    /// <summary>
    /// Regenerates everything from pipeLine's current points and restarts or clears the sweep. It
    /// needs at least one point and dereferences raw ConnectionPoint pointers.
    /// </summary>
    public unsafe void rebuild(bool disableRings, PipeSplineBehaviour.NewPointRange? newPointRange) {
	    
	    foreach (var ring in rings) {
		    Destroy(ring);
	    }

	    rings.Clear();
	    
	    bool isClosed = pipeLine.isClosedLoop;

	    var firstPoint = pipeLine.points[0].p;
	    var lastPoint = pipeLine.points[pipeLine.points.Count - 1].p;
	    
	    List<Vector3> controlPoints = new List<Vector3>();
		 controlPoints.Capacity = pipeLine.points.Count + 2;
		 // If the top point is indeed an end, we need to add one additional
		 if (!isClosed && firstPoint->connectionType != ConnectionPointType.IntermediateConnection) {
			 Vector3 pos = firstPoint->getPosition(PiperMain.p.game.world);
			 Vector3 f = firstPoint->getForwardsDirection(PiperMain.p.game.world);
			 controlPoints.Add(pos + f * 0.5f);
		 }

		 // This is 1 when a start stub was added and 0 otherwise; NewPointRange indices are
		 // shifted by it.
		 int pipeLinePointsStartIndex = controlPoints.Count;
		 for (int i = 0; i < pipeLine.points.Count; i++) {
			 controlPoints.Add(pipeLine.points[i].p->getPosition(PiperMain.p.game.world));
		 }
		 
		 // If the last point is indeed an end, we need to add one additional
		 if (!isClosed && lastPoint->connectionType != ConnectionPointType.IntermediateConnection) {
			 Vector3 pos = lastPoint->getPosition(PiperMain.p.game.world);
			 Vector3 f = lastPoint->getForwardsDirection(PiperMain.p.game.world);
			 controlPoints.Add(pos + f * 0.5f);
		 }
		 
		 // Arc length along the centerline at each control point, so we can tell where each new section starts and ends.
		 float[] cumulativeDistance = new float[controlPoints.Count];
		 // Points (0,0,0), (3,0,0), (3,4,0) give 0, 3, 7. These are chord lengths, not the length
		 // of the corner-smoothed spline.
		 for (int i = 1; i < controlPoints.Count; i++) {
			 cumulativeDistance[i] = cumulativeDistance[i - 1] + Vector3.Distance(controlPoints[i - 1], controlPoints[i]);
		 }

		 SetupBuildAnimation(newPointRange, pipeLinePointsStartIndex, cumulativeDistance);

		 List<BezierKnot> newKnots = SmoothCornerSplineTool.generate(controlPoints, cornerOffset, cornerCpOffset, isClosed);

		 // Temp-allocated, so it is disposed in the finally block even if extrusion throws.
		 var spline = new NativeSpline(newKnots, null, isClosed, Unity.Mathematics.float4x4.identity, true, Allocator.Temp);

		 // t is normalized from 0 to 1 along the spline, and the ring faces along the tangent.
		 void addRing(float t, GameObject prefab) {
			 var ring = GameObject.Instantiate<GameObject>(prefab, this.transform);
			 rings.Add(ring);
			 SplineUtility.Evaluate(spline, t, out var pos, out var tangent, out var up);
			 ring.transform.position = pos;
			 ring.transform.rotation = Quaternion.LookRotation(tangent, up);
		 }
		 
		 // Create sweep mesh
		 try {
			 SplineMesh.Extrude(new[] { spline }, mesh, radius, sides, segmentsPerMetre, false, new Vector2(0, 1));
			 
			 // Solve what is to be filled in with rings
			 if (!isClosed) {
				 // startPoint represents end point of pipeline
				 if (firstPoint->connectionType == ConnectionPointType.IntermediateConnection) {
					 if (firstPoint->connectedTo == null || NodeLogic.intermediateGetOtherSide(PiperMain.p.game.world, firstPoint)->connectedTo == null) {
						 addRing(0, endRingPrefab);
					 }
				 }
				 
				 if (lastPoint->connectionType == ConnectionPointType.IntermediateConnection) {
					 if (lastPoint->connectedTo == null || NodeLogic.intermediateGetOtherSide(PiperMain.p.game.world, lastPoint)->connectedTo == null) {
						 addRing(1, endRingPrefab);
					 }
				 }
			 }
			 
			 if (ringPrefab != null && !disableRings) {
				 var splineLength = spline.GetLength();
				 // With ringsPerMetre 0.5 the spacing is 2; on a 7-long spline rings land at 2 and
				 // 4, since 6 is not below 7 - 1.
				 var distanceBetweenRings = 1f / (ringsPerMetre);
				 for (float dist = distanceBetweenRings; dist < splineLength - distanceBetweenRings * 0.5f; dist += distanceBetweenRings) {
					 var t = dist / splineLength;
					 addRing(t, ringPrefab);
				 }
			 }

			 updateMaterial();
		 } finally {
			 spline.Dispose();
		 }
    }

    // Works out the initial and target reveal ranges along the centerline for a freshly created spline. A new
    // section between existing pipe fills in from both sides towards its middle; otherwise it fills in from one side.
    private void SetupBuildAnimation(PipeSplineBehaviour.NewPointRange? newPointRange, int pipeLinePointsStartIndex, float[] cumulativeDistance) {
	    buildElapsed = 0f;

	    float totalLength = cumulativeDistance[cumulativeDistance.Length - 1];

	    if (newPointRange == null) {
		    revealUpTo = revealUpToStart = revealUpToTarget = Far;
		    revealFrom = revealFromStart = revealFromTarget = Far;
		    buildAnimating = false;
		    return;
	    }

	    // Indices are shifted past the start stub so they index cumulativeDistance.
	    int firstPointIndex = pipeLinePointsStartIndex + newPointRange.Value.firstIndex;
	    int lastPointIndex = pipeLinePointsStartIndex + newPointRange.Value.lastIndex;

	    // A range touching the line's first or last point extends to 0 or totalLength, so the stub
	    // segment is swept too.
	    bool touchesLineStart = newPointRange.Value.firstIndex == 0;
	    bool touchesLineEnd = newPointRange.Value.lastIndex == pipeLine.points.Count - 1;

	    float fromDist = touchesLineStart ? 0f : cumulativeDistance[firstPointIndex];
	    float toDist = touchesLineEnd ? totalLength : cumulativeDistance[lastPointIndex];

	    // A lower side means existing pipe lies before the new section, and an upper side means
	    // existing pipe lies after it.
	    bool hasLowerSide = fromDist > 0f;
	    bool hasUpperSide = toDist < totalLength;

	    // For fromDist 2 and toDist 6, revealUpTo goes from 2 to 4 and revealFrom goes from 6 to
	    // 4.
	    if (hasLowerSide && hasUpperSide) {
		    float middle = (fromDist + toDist) * 0.5f;
		    revealUpToStart = fromDist;
		    revealUpToTarget = middle;
		    revealFromStart = toDist;
		    revealFromTarget = middle;
	    } else if (hasLowerSide) {
		    revealUpToStart = fromDist;
		    revealUpToTarget = totalLength;
		    revealFromStart = revealFromTarget = Far;
	    } else if (hasUpperSide) {
		    // Only the far side exists, so revealFrom sweeps down to 0 while revealUpTo stays at
		    // -Far.
		    revealFromStart = toDist;
		    revealFromTarget = 0f;
		    revealUpToStart = revealUpToTarget = -Far;
	    } else {
		    revealUpToStart = 0f;
		    revealUpToTarget = totalLength;
		    revealFromStart = revealFromTarget = Far;
	    }

	    revealUpTo = revealUpToStart;
	    revealFrom = revealFromStart;

	    // If neither bound moves, no sweep runs.
	    buildAnimating = !Mathf.Approximately(revealUpToTarget, revealUpToStart)
		    || !Mathf.Approximately(revealFromTarget, revealFromStart);
    }

    private void Update() {
	    if (buildAnimating) {
		    buildElapsed += Time.deltaTime;
		    // A duration of zero or less finishes on the first frame.
		    float t = buildAnimationDuration > 0f ? Mathf.Clamp01(buildElapsed / buildAnimationDuration) : 1f;
		    // Ending parks both bounds at Far, the same state used when there is no sweep.
		    if (t >= 1f) {
			    buildAnimating = false;
			    revealUpTo = Far;
			    revealFrom = Far;
		    } else {
			    revealUpTo = Mathf.Lerp(revealUpToStart, revealUpToTarget, t);
			    revealFrom = Mathf.Lerp(revealFromStart, revealFromTarget, t);
		    }
		    updateMaterial();
		    return;
	    }

	    const int updateEveryNTicks = 6;
	    // Entity id mod 6 against tick mod 6 staggers the refreshes, so each pipe updates on one
	    // tick in six.
	    if (EntityId.ToULong(this.gameObject.GetEntityId()) % updateEveryNTicks != PiperMain.p.game.world.data.currentTick % updateEveryNTicks) { return; }

	    updateMaterial();
    }

    unsafe private void updateMaterial() {
	    ConnectionPoint* first = pipeLine.points[0].p;
	    ConnectionPoint* last = pipeLine.points[pipeLine.points.Count - 1].p;
	    // Conveyor offset: 0 unless the first point is consuming; then its sign depends on which end is nearer the producer.
	    float contentsOffset = (first->consuming)
		    ? (first->distanceFromProducer < last->distanceFromProducer ? -1f : 1f)
		    : 0f;
	    // This gives a scroll speed of -0.5, 0 or 0.5.
	    contentsOffset *= 0.5f;
	    FluidPrototypeId fluidType = first->currentItemType;
	    FluidPrototype fluidPrototype = FluidPrototypes.instance[fluidType];
	    Vector4 fluidColor = fluidPrototype.color;
	    // RGB is doubled and alpha forced to 1 for the emission color.
	    var emissionScale = 2f;
	    fluidColor.x *= emissionScale * 1;
	    fluidColor.y *= emissionScale * 1;
	    fluidColor.z *= emissionScale * 1;
	    fluidColor.w = 1f;

	    // Glass children: push this fluid's color/texture/emission. The shared contentsBlock is reused for the pipe
	    // itself below, so re-set its state explicitly.
	    foreach (var mr in this.GetComponentsInChildren<MeshRenderer>()) {
		    // Reading the existing block first keeps other properties already set on that
		    // renderer. GetComponentsInChildren also returns this object's own renderer.
		    mr.GetPropertyBlock(contentsBlock);
		    contentsBlock.SetFloat("_ScrollSpeed", contentsOffset);
		    contentsBlock.SetVector("_EmissionColor", fluidColor);
		    contentsBlock.SetFloat("_ForceGlass", 1f);
		    contentsBlock.SetTexture("_FluidTexture", fluidPrototype.fluidTexture);
		    contentsBlock.SetFloat("_GlassWidth", fluidPrototype.glassWidth);
		    contentsBlock.SetFloat("_EmissionMod", fluidPrototype.emissionMod);
		    mr.SetPropertyBlock(contentsBlock);
	    }

	    // Pipe itself.
	    MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
	    // This renderer also got the fluid values in the loop above, so only _ForceGlass is reset
	    // here and the sweep bounds are added.
	    meshRenderer.GetPropertyBlock(contentsBlock);
	    contentsBlock.SetFloat("_ForceGlass", 0f);
	    contentsBlock.SetFloat("_RevealUpTo", revealUpTo);
	    contentsBlock.SetFloat("_RevealFrom", revealFrom);
	    meshRenderer.SetPropertyBlock(contentsBlock);
    }
}
