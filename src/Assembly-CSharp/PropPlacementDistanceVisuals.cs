/*
 * Draws guide lines from a candidate placement point to nearby props of an "avoid" type and to the
 * closest prop of an "anchor" type, and judges whether a placement there meets those distance
 * rules. Update runs the physics searches, caches the props it finds, then draws the lines from
 * that cache. IsPlacementAllowed reads the same cache, so it reflects whatever the most recent
 * Update call found. Initialize must run before Update, because it creates the line pool and the
 * cache list. Line renderers are pooled under the parent transform and are hidden rather than
 * destroyed, so Cleanup followed by Update reuses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public class PropPlacementDistanceVisuals
{
	/// <summary>
	/// Avoid lines switch to their InRange material when the prop is closer than avoidMinDistance,
	/// which breaks the rule. Anchor lines switch to theirs when the anchor is within
	/// anchorMaxDistance, which meets the rule. A null material leaves the renderer's current
	/// material unchanged.
	/// </summary>
	public Material avoidLineMaterial;
	public Material avoidLineMaterialInRange;
	public Material anchorLineMaterial;
	public Material anchorLineMaterialInRange;

	// pinned parameters
	[NonSerialized] Transform _parent;
	/// <summary>
	/// This pool only grows. Entries beyond the current avoid count are deactivated rather than
	/// removed.
	/// </summary>
	[NonSerialized] List<LineRenderer> _avoidLines;
	[NonSerialized] LineRenderer _anchorLine;

	/// <summary>
	/// These hold the results of the last Update call, and IsPlacementAllowed relies on them.
	/// </summary>
	[NonSerialized] List<PropBehaviour> _cachedAvoids;
	[NonSerialized] PropBehaviour _cachedAnchor;

	const int ArcSegments = 20;
	/// <summary>
	/// A line counts as lying along the plane when the absolute dot product of its direction with
	/// the plane normal is below 0.3. Such lines are drawn as arcs.
	/// </summary>
	const float SamePlaneDotThreshold = 0.3f;

	public void Initialize(Transform parent)
	{
		_parent = parent;
		_avoidLines = new List<LineRenderer>();
		_cachedAvoids = new List<PropBehaviour>();
	}

	public void Update(
		Vector3 placementPos,
		Vector3 planeNormal,
		PropPlacementSettings settings,
		PropBehaviour exclude = null)
	{
		if (settings == null)
		{
			Cleanup();
			return;
		}

		// The exclude prop is left out of both searches. When settings has no avoid or anchor id,
		// the matching search returns an empty list or null.
		_cachedAvoids = FindNearbyPropsOfType(placementPos, settings.avoidDetectionRange, settings.avoidId, exclude);

		_cachedAnchor = FindClosestPropOfType(placementPos, settings.anchorDetectionRange, settings.anchorId, exclude);

		UpdateAvoidLines(placementPos, planeNormal, settings);
		UpdateAnchorLine(placementPos, planeNormal, settings);
	}

	/// <summary>
	/// Checks run in this order: avoid distance, anchor distance, anchor capacity, then cold. The
	/// first failure returns its reason. Call Update with the same position and settings first,
	/// otherwise the cached props are stale.
	/// </summary>
	public bool IsPlacementAllowed(
		Vector3 placementPos,
		PropPlacementSettings settings,
		out string reason,
		PropHandle excludeSelf = default)
	{
		if (settings == null)
		{
			reason = "";
			return true;
		}

		if (settings.avoidId != PropPrototypeId.None && _cachedAvoids != null)
		{
			foreach (PropBehaviour avoid in _cachedAvoids)
			{
				// The comparison is strict. With avoidMinDistance 2, a prop exactly 2 units away
				// still passes.
				if (Vector3.Distance(placementPos, avoid.transform.position) < settings.avoidMinDistance)
				{
					reason = $"Too close to {PropPrototypes.instance[settings.avoidId].name}";
					return false;
				}
			}
		}

		if (settings.anchorId != PropPrototypeId.None)
		{
			// If no anchor was found within anchorDetectionRange, placement fails even when
			// anchorMaxDistance is larger. A distance equal to the maximum passes.
			if (_cachedAnchor == null ||
				Vector3.Distance(placementPos, _cachedAnchor.transform.position) > settings.anchorMaxDistance)
			{
				reason = $"Too far from {PropPrototypes.instance[settings.anchorId].name}";
				return false;
			}

			if (settings.anchorUsesCapacity)
			{
				int occupancy = PropLogic.GetAreaFluidSourceOccupancy(
					PiperMain.p.game.world, _cachedAnchor.propHandle, excludeSelf);
				int capacity = PropLogic.GetAreaFluidSourceCapacity(
					PiperMain.p.game.world, _cachedAnchor.propHandle);
				// A capacity of 0 always reports full. excludeSelf keeps the placed prop out of
				// the occupancy count.
				if (occupancy >= capacity)
				{
					reason = $"{PropPrototypes.instance[settings.anchorId].name} is full";
					return false;
				}
			}
		}

		// CanPlaceNeedsCold fills in reason itself when it refuses.
		if (settings.needsCold && !PropLogic.CanPlaceNeedsCold(
			PiperMain.p.game.world, placementPos, excludeSelf, settings.usesColdCapacity, out reason))
		{
			return false;
		}

		reason = "";
		return true;
	}

	/// <summary>
	/// Lines are only deactivated here, so the pool and its GameObjects survive for the next
	/// Update.
	/// </summary>
	public void Cleanup()
	{
		if (_avoidLines != null)
		{
			foreach (LineRenderer lr in _avoidLines)
			{
				if (lr != null)
				{
					lr.gameObject.SetActive(false);
				}
			}
		}

		if (_anchorLine != null)
		{
			_anchorLine.gameObject.SetActive(false);
		}

		_cachedAvoids?.Clear();
		_cachedAnchor = null;
	}

	void UpdateAvoidLines(Vector3 placementPos, Vector3 planeNormal, PropPlacementSettings settings)
	{
		EnsureAvoidLineCount(_cachedAvoids.Count);

		for (int i = 0; i < _cachedAvoids.Count; i++)
		{
			_avoidLines[i].gameObject.SetActive(true);

			Material mat = Vector3.Distance(placementPos, _cachedAvoids[i].transform.position) < settings.avoidMinDistance
				? avoidLineMaterialInRange
				: avoidLineMaterial;

			UpdateLine(_avoidLines[i], placementPos, _cachedAvoids[i].transform.position, planeNormal, mat);
		}

		// Pooled lines left over from an earlier, larger avoid set are hidden here.
		for (int i = _cachedAvoids.Count; i < _avoidLines.Count; i++)
		{
			_avoidLines[i].gameObject.SetActive(false);
		}
	}

	void UpdateAnchorLine(Vector3 placementPos, Vector3 planeNormal, PropPlacementSettings settings)
	{
		if (_cachedAnchor == null)
		{
			if (_anchorLine != null)
			{
				_anchorLine.gameObject.SetActive(false);
			}

			return;
		}

		if (_anchorLine == null)
		{
			_anchorLine = CreateLineRenderer("AnchorLine");
		}

		_anchorLine.gameObject.SetActive(true);

		Material mat = Vector3.Distance(placementPos, _cachedAnchor.transform.position) <= settings.anchorMaxDistance
			? anchorLineMaterialInRange
			: anchorLineMaterial;

		UpdateLine(_anchorLine, placementPos, _cachedAnchor.transform.position, planeNormal, mat);
	}

	void UpdateLine(LineRenderer lr, Vector3 from, Vector3 to, Vector3 planeNormal, Material mat)
	{
		if (mat != null)
		{
			lr.material = mat;
		}

		// The start point is lifted 0.02 units along the plane normal so it sits just off the
		// surface.
		Vector3 lineFrom = from + planeNormal * 0.02f;

		// When the two points coincide, normalized yields a zero vector, the dot product is 0, and
		// the result is a flat arc of height 0.
		bool onSamePlane = Mathf.Abs(Vector3.Dot((to - from).normalized, planeNormal)) < SamePlaneDotThreshold;

		if (onSamePlane)
		{
			// The arc height is 30% of the span, capped at 2. A 4-unit span gives 1.2; a 10-unit
			// span gives 2.
			float arcHeight = Mathf.Min(Vector3.Distance(lineFrom, to) * 0.3f, 2f);
			lr.positionCount = ArcSegments + 1;
			for (int s = 0; s <= ArcSegments; s++)
			{
				float t = s / (float)ArcSegments;
				// The factor 4t(1−t) is 0 at both ends and 1 at t = 0.5 (s = 10). So the endpoints
				// stay fixed and the midpoint is raised by the full arcHeight.
				Vector3 point = Vector3.Lerp(lineFrom, to, t) + planeNormal * (arcHeight * 4f * t * (1f - t));
				lr.SetPosition(s, point);
			}
		}
		else
		{
			lr.positionCount = 2;
			lr.SetPosition(0, lineFrom);
			lr.SetPosition(1, to);
		}
	}

	void EnsureAvoidLineCount(int count)
	{
		while (_avoidLines.Count < count)
		{
			// Each new line is named after its pool index.
			_avoidLines.Add(CreateLineRenderer($"AvoidLine_{_avoidLines.Count}"));
		}
	}

	LineRenderer CreateLineRenderer(string goName)
	{
		GameObject go = new GameObject(goName);
		go.transform.SetParent(_parent);

		LineRenderer lr = go.AddComponent<LineRenderer>();
		// World space is needed because UpdateLine sets world positions.
		lr.useWorldSpace = true;
		lr.startWidth = 0.05f;
		lr.endWidth = 0.05f;
		lr.shadowCastingMode = ShadowCastingMode.Off;
		lr.receiveShadows = false;

		return lr;
	}

	/// <summary>
	/// OverlapSphere tests colliders, not transform positions, so a prop can be included while its
	/// pivot lies outside the radius. The seen set stops a prop with several colliders from being
	/// added more than once.
	/// </summary>
	static List<PropBehaviour> FindNearbyPropsOfType(Vector3 center, float radius, PropPrototypeId id, PropBehaviour exclude = null)
	{
		List<PropBehaviour> result = new();
		if (id == PropPrototypeId.None)
			return result;

		HashSet<PropBehaviour> seen = new();
		Collider[] colliders = Physics.OverlapSphere(center, radius);
		foreach (Collider col in colliders)
		{
			PropBehaviour pb = Utils.getPropBehaviour(col.transform);
			if (pb == null) continue;
			if (pb.PropPrototypeId != id) continue;
			if (!seen.Add(pb)) continue;
			if (pb == exclude) continue;

			result.Add(pb);
		}
		return result;
	}

	/// <summary>
	/// This is the same search as above, keeping the match whose transform is nearest the center.
	/// On a tie, the first one found stays.
	/// </summary>
	static PropBehaviour FindClosestPropOfType(Vector3 center, float radius, PropPrototypeId id, PropBehaviour exclude = null)
	{
		if (id == PropPrototypeId.None)
			return null;

		PropBehaviour closest = null;
		float closestDist = float.MaxValue;

		HashSet<PropBehaviour> seen = new();
		Collider[] colliders = Physics.OverlapSphere(center, radius);
		foreach (Collider col in colliders)
		{
			PropBehaviour pb = Utils.getPropBehaviour(col.transform);
			if (pb == null) continue;
			if (pb.PropPrototypeId != id) continue;
			if (!seen.Add(pb)) continue;
			if (pb == exclude) continue;

			float dist = Vector3.Distance(center, pb.transform.position);
			if (dist < closestDist)
			{
				closestDist = dist;
				closest = pb;
			}
		}
		return closest;
	}
}
