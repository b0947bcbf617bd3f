using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Moves and turns its object through authored waypoints, one after another (cutscene cameras).
/// </summary>
public class ObjectTransformTweener : MonoBehaviour
{
    public List<Transform> waypoints = new List<Transform>();
    /// <summary>
    /// Seconds from one waypoint to the next
    /// </summary>
    public float secondsPerWaypoint = 5f;
    public Ease ease = Ease.Linear;

    private Sequence sequence;
    private Vector3 startPosition;
    private Quaternion startRotation;
    private bool startRecorded = false;

    public void StartTween(Action onComplete = null)
    {
        KillTween();

        // Every run starts from where the object was authored
        if (!startRecorded)
        {
            startPosition = transform.position;
            startRotation = transform.rotation;
            startRecorded = true;
        }
        transform.position = startPosition;
        transform.rotation = startRotation;

        sequence = DOTween.Sequence();
        Vector3 from = startRotation.eulerAngles;
        foreach (Transform waypoint in waypoints)
        {
            // Turn each axis the short way round
            Vector3 segmentFrom = from;
            Vector3 segmentTo = waypoint.eulerAngles;
            Vector3 turn = new Vector3(Mathf.DeltaAngle(segmentFrom.x, segmentTo.x), Mathf.DeltaAngle(segmentFrom.y, segmentTo.y), Mathf.DeltaAngle(segmentFrom.z, segmentTo.z));
            sequence.Append(transform.DOMove(waypoint.position, secondsPerWaypoint).SetEase(ease));
            sequence.Join(DOTween.To(t => transform.rotation = Quaternion.Euler(segmentFrom + turn * t), 0f, 1f, secondsPerWaypoint).SetEase(ease));
            from = segmentTo;
        }
        sequence.OnComplete(() => onComplete?.Invoke());
    }

    public void KillTween()
    {
        sequence?.Kill();
        sequence = null;
    }
}
