using System;
using System.Collections.Generic;
using UnityEngine;


public class PipeSyncer {
	
	// Note: Those are not the actual pipe pieces.
	// Instead, there are seperate objects: PipeControl in world space.
	// And PipePiecePrefab in screen space. These do need to align tho :)
	Dictionary<PipeType, PipeBody> pipeBodyPrefabs = new Dictionary<PipeType, PipeBody>();
	Dictionary<PipeType, GameObjectPool<PipeBody>> pipeBodyObjectPools = new Dictionary<PipeType, GameObjectPool<PipeBody>>();
	Dictionary<PipeKey, PipeBody> livePipeBodies = new Dictionary<PipeKey, PipeBody>();

	/// Identifies a single spawned pipe body by its connection pair plus pipe material.
	struct PipeKey : IEquatable<PipeKey> {
		public ConnectionPair connection;
		/// <summary>
		/// Because pipeType is part of the key, the same connection with another type is a separate
		/// entry.
		/// </summary>
		public PipeType pipeType;

		public bool Equals(PipeKey other) => connection.Equals(other.connection) && pipeType == other.pipeType;
		public override int GetHashCode() => HashCode.Combine(connection, (int)pipeType);
	}
	
	Dictionary<PipeType, PipeSplineBehaviour> pipeSplinePrefabs = new Dictionary<PipeType, PipeSplineBehaviour>();
	Dictionary<PipeType, GameObjectPool<PipeSplineBehaviour>> pipeSplineObjectPools = new Dictionary<PipeType, GameObjectPool<PipeSplineBehaviour>>();
	Dictionary<PipeLine, PipeSplineBehaviour> livePipeSplines = new Dictionary<PipeLine, PipeSplineBehaviour>();
	
	World world;
	
	public PipeSyncer(World world) {
		this.world = world;

		foreach (PipeType pt in Enum.GetValues(typeof(PipeType))) {
			// Every PipeType value needs both a PipePrefabReal and a PipeSplinePrefab resource
			// named after it.
			pipeBodyPrefabs[pt] = Resources.Load<GameObject>($"PipePrefabReal{pt}").GetComponent<PipeBody>();
			SUtil.ReleaseAssert(pipeBodyPrefabs[pt] != null, "");
			pipeBodyObjectPools[pt] = new GameObjectPool<PipeBody>();
			
			pipeSplinePrefabs[pt] = Resources.Load<GameObject>($"PipeSplinePrefab{pt}").GetComponent<PipeSplineBehaviour>();
			SUtil.ReleaseAssert(pipeSplinePrefabs[pt] != null, "");
			pipeSplineObjectPools[pt] = new GameObjectPool<PipeSplineBehaviour>();
		}
	}

	/// <summary>
	/// Returns null when point a no longer exists or no body is live for the pair, for example when
	/// it is out of range.
	/// </summary>
	public unsafe PipeBody tryGet(ConnectionPair pair) {
		ConnectionPoint* pA = world.tryGet(pair.a);
		if (pA == null) { return null; }

		// The key uses point a's current pipe type, so a body of another type is not found.
		var pipeKey = new PipeKey {
			connection = pair,
			pipeType = pA->pipeType,
		};

		livePipeBodies.TryGetValue(pipeKey, out PipeBody pipeBody);
		return pipeBody;
	}
	
	// Pipe body
	private unsafe bool isStillAlive(PipeBody liveObject) {
		// No longer even proctuded to exist?
		if (!world.directedConnections.Contains(liveObject.connection)) { return false; }
			
		// Is it out of sight, out of distance
		ConnectionPoint* cpA = world.get(liveObject.connection.a);
		ConnectionPoint* cpB = world.get(liveObject.connection.b);
		Vector3 posA = cpA->getPosition(world);
		Vector3 posB = cpB->getPosition(world);
		Vector3 player = PiperMain.p.game.playerObject.transform.position;
		float dA = (posA - player).sqrMagnitude;
		float dB = (posB - player).sqrMagnitude;
		float distSq = Math.Min(dA, dB);
		
		// A body is removed once both ends are over 100 units from the player; 10_000 is that
		// distance squared.
		if (distSq > 10_000f) { return false; }
			
		return true;
	}

	// True if any control point of the line is within `distance` world units of the local player.
	private unsafe bool isWithinDistanceLimit(PipeLine line, float distance) {
		Vector3 player = PiperMain.p.game.playerObject.transform.position;
		float limitSq = distance * distance;
		for (int i = 0; i < line.points.Count; i++) {
			Vector3 p = line.points[i].p->getPosition(world);
			// The comparison is strict, so a point exactly at the limit does not count.
			if ((p - player).sqrMagnitude < limitSq) { return true; }
		}
		return false;
	}

	// A line that's entirely made of hidden-bridge inner points is an internal jump-over connection and renders nothing.
	private unsafe bool isHiddenBridgeLine(PipeLine line) {
		// An empty line is not a hidden bridge; without this check the loop below would return
		// true for it.
		if (line.points.Count == 0) { return false; }
		for (int i = 0; i < line.points.Count; i++) {
			if (line.points[i].p->connectionType != ConnectionPointType.HiddenIntermediateInner) { return false; }
		}
		return true;
	}
	
	// Pipeline
	private bool isStillAlive(PipeSplineBehaviour liveObject) {
		// No longer even proctuded to exist?
		if (!world.pipeLines.Contains(liveObject.pipeLine)) { return false; }
			    	
		// Is it out of sight, out of distance
		if (!isWithinDistanceLimit(liveObject.pipeLine, SystemSync.FADEOUT_DISTANCE)) { return false; }
			
		return true;
	}
	
	public void sync(bool isInitialSync) {
		syncPipeBodies(isInitialSync);
		syncPipelineSplineMeshes(isInitialSync);
	}

	unsafe void syncPipeBodies(bool isInitialSync) {
		// Removal is deferred because the dictionary cannot change while it is being enumerated.
		List<PipeKey> toRemove = null;
		foreach (KeyValuePair<PipeKey, PipeBody> kvp in livePipeBodies) {
			if (!isStillAlive(kvp.Value)) {
				PipeBody deadBody = kvp.Value;
				pipeBodyObjectPools[kvp.Key.pipeType].destroy(deadBody);
				(toRemove ??= new List<PipeKey>()).Add(kvp.Key);
			}
		}
		if (toRemove != null) {
			foreach (var k in toRemove) {
				livePipeBodies.Remove(k);
			}
		}
			
		// Those already exist
		foreach (ConnectionPair pair in world.directedConnections) {
				
			// Skip the internal jump-over segments.
			ConnectionPoint* pA = world.get(pair.a);
			ConnectionPoint* pB = world.get(pair.b);
			// Connections touching a hidden bridge point are skipped, matching isHiddenBridgeLine
			// for lines.
			if (pA->connectionType == ConnectionPointType.HiddenIntermediateInner || pB->connectionType == ConnectionPointType.HiddenIntermediateInner) {
				continue;
			}
			
			// Is it out of sight, out of distance
			Vector3 posA = pA->getPosition(world);
			Vector3 posB = pB->getPosition(world);
			Vector3 player = PiperMain.p.game.playerObject.transform.position;
			float dA = (posA - player).sqrMagnitude;
			float dB = (posB - player).sqrMagnitude;
			float distSq = Math.Min(dA, dB);
			
			if (distSq > SystemSync.FADEIN_DISTANCE * SystemSync.FADEIN_DISTANCE) { continue; }

			var pipeKey = new PipeKey {
				connection = pair,
				pipeType = pA->pipeType,
			};

			// Existing?
			PipeBody alreadyExisting = null;
			// Only a newly spawned body gets setup; a live one is not refreshed here.
			if (!livePipeBodies.TryGetValue(pipeKey, out alreadyExisting)) {
				alreadyExisting = pipeBodyObjectPools[pipeKey.pipeType].instantiate(pipeBodyPrefabs[pipeKey.pipeType]);
				livePipeBodies[pipeKey] = alreadyExisting;
				alreadyExisting.transform.SetParent(PiperMain.p.game.liveListObject.transform);

				// Bodies that appear on the initial sync, or because the player walked into range,
				// do not animate.
				bool isNewPlacement = !isInitialSync && distSq < SystemSync.COUNT_AS_NEW_PLACEMENT_DISTANCE * SystemSync.COUNT_AS_NEW_PLACEMENT_DISTANCE;
				alreadyExisting.setup(pair, isNewPlacement);
			}
			
		}
	}

	/// <summary>
	/// Removal must come first, since it gathers the edges of lines gone in this sync. That is how
	/// a line rebuilt from them finds its new part. A line with no removed line behind it counts as
	/// wholly new.
	/// </summary>
	public void syncPipelineSplineMeshes(bool isInitialSync) {
		// Edges (both directions) of the lines removed in this sync, so that a line rebuilt from them can tell which
		// of its edges are new.
		HashSet<(ConnectionPointHandle, ConnectionPointHandle)> recentlyLiveEdges = new HashSet<(ConnectionPointHandle, ConnectionPointHandle)>();
		List<PipeLine> toRemove = null;
		foreach (KeyValuePair<PipeLine, PipeSplineBehaviour> kvp in livePipeSplines) {
			if (!isStillAlive(kvp.Value)) {
				PipeSplineBehaviour deadSpline = kvp.Value;

				List<ConnectionPointHandle> removedPoints = kvp.Key.points;
				for (int i = 0; i < removedPoints.Count - 1; i++) {
					// Both directions are stored so that a rebuilt line running the other way
					// still matches.
					recentlyLiveEdges.Add((removedPoints[i], removedPoints[i + 1]));
					recentlyLiveEdges.Add((removedPoints[i + 1], removedPoints[i]));
				}
				// A closed loop also has an edge from its last point back to its first.
				if (kvp.Key.isClosedLoop && removedPoints.Count > 1) {
					recentlyLiveEdges.Add((removedPoints[removedPoints.Count - 1], removedPoints[0]));
					recentlyLiveEdges.Add((removedPoints[0], removedPoints[removedPoints.Count - 1]));
				}

				pipeSplineObjectPools[kvp.Key.pipeType].destroy(deadSpline);
				(toRemove ??= new List<PipeLine>()).Add(kvp.Key);
			}
		}
		if (toRemove != null) {
			foreach (var k in toRemove) {
				livePipeSplines.Remove(k);
			}
		}

		// Other than that, keep consistent with the pipeline container
		foreach (PipeLine pl in world.pipeLines) {
			
			// Internal jump over the teleporter entity, no need to be rendered
			if (isHiddenBridgeLine(pl)) { continue; }
			
			// Out of sight
			if (!isWithinDistanceLimit(pl, SystemSync.FADEIN_DISTANCE)) { continue; }

			// Existing?
			PipeSplineBehaviour alreadyExisting = null;
			if (!livePipeSplines.TryGetValue(pl, out alreadyExisting)) {
				alreadyExisting = pipeSplineObjectPools[pl.pipeType].instantiate(pipeSplinePrefabs[pl.pipeType]);
				livePipeSplines[pl] = alreadyExisting;
				alreadyExisting.transform.SetParent(PiperMain.p.game.liveListObject.transform);

				// Same rule as for pipe bodies: only lines near the player, outside the initial
				// sync, animate.
				bool isNewPlacement = !isInitialSync && isWithinDistanceLimit(pl, SystemSync.COUNT_AS_NEW_PLACEMENT_DISTANCE);
				PipeSplineBehaviour.NewPointRange? newPointRange = !isNewPlacement ? null : ComputeNewPointRange(pl, recentlyLiveEdges);

				alreadyExisting.setup(pl, newPointRange);
			}
				
		}
	}

	// Which section of a pipeline is new (i.e. its ConnectionPointHandle pairs are not in `recentlyLiveEdges`)?
	// Returns the inclusive [first, last] range of point indices into `pipeLine.points`, or null if nothing is new
	// or the new edges are not contiguous.
	private static PipeSplineBehaviour.NewPointRange? ComputeNewPointRange(PipeLine pipeLine, HashSet<(ConnectionPointHandle, ConnectionPointHandle)> recentlyLiveEdges) {
		int n = pipeLine.points.Count;
		// A line with fewer than two points has no edges.
		if (n < 2) { return null; }

		int first = -1;
		int last = -1;
		// Edge i joins points i and i+1. A closed loop's closing edge is not checked here.
		for (int i = 0; i < n - 1; i++) {
			if (!recentlyLiveEdges.Contains((pipeLine.points[i], pipeLine.points[i + 1]))) {
				if (first == -1) { first = i; }
				last = i;
			}
		}

		// first == -1: every edge is pre-existing, nothing to animate.
		if (first == -1) { return null; }

		// Non-contiguous new edges can't be rendered with a single reveal, so skip the animation.
		for (int i = first; i <= last; i++) {
			// Any old edge inside the span is a gap. For example, new edges 1 and 3 with edge 2
			// old give null.
			if (recentlyLiveEdges.Contains((pipeLine.points[i], pipeLine.points[i + 1]))) { return null; }
		}

		// Convert last edge index → inclusive last point index.
		return new PipeSplineBehaviour.NewPointRange(first, last + 1);
	}

}
