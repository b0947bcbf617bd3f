/*
 * Rebuilds the attached SplineContainer's spline from the positions of the points GameObjects at
 * most once every 0.1 seconds, using SmoothCornerSplineTool to generate the knots.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Splines;

public class TestSplineScript : MonoBehaviour
{
    public GameObject[] points;
    public float off = 0.2f;
    public float cpOff = 0.1f;

    private double lastUpdate;
    private UnityEngine.Mesh mesh;
    private const bool useFastSpline = false;

    private void Awake()
    {
        GetComponent<SplineContainer>().enabled = true;
        GetComponent<SplineExtrude>().enabled = true;
    }

    private void Update()
    {
        // Real time since startup ignores Time.timeScale, so the throttle keeps running while the
        // game is paused.
        var time = Time.realtimeSinceStartupAsDouble;
        if (time - lastUpdate < 0.1)
            return;
        lastUpdate = time;

        var knots = SmoothCornerSplineTool.generate(points.Select(o => o.transform.position).ToList(), off, cpOff, false);

        var spline = GetComponent<SplineContainer>().Spline;
        // Each rebuild clears the spline and refills it, replacing every knot.
        spline.Clear();
        spline.UpVectorCalcType = UpVectorCalcType.TowardsNextKnot;
        foreach (var knot in knots)
        {
            spline.Add(knot);
        }
    }
}
