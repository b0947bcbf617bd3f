// Stand-in for DOTween Pro (DG.Tweening): DOTweenPath, a component that moves its transform along waypoints.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class ABSAnimationComponent : MonoBehaviour
    {
        public float delay;
        public float duration = 1;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public bool autoPlay = true;
        public bool autoKill = true;
        public Tween tween;
    }

    // Moves from where the transform is to each waypoint in turn, at even speed along the path, over the duration.
    // With no waypoints it stays put and completes after the duration.
    public class DOTweenPath : ABSAnimationComponent
    {
        public bool isLocal;
        public List<Vector3> wps = new List<Vector3>();

        void Awake()
        {
            build();
        }

        public void DORestart()
        {
            if (tween == null || !tween.active)
                build();
            tween.Restart();
        }

        void build()
        {
            Vector3[] points = null;
            float[] lengths = null;
            Tweener t = new Tweener(duration,
                () =>
                {
                    points = new Vector3[wps.Count + 1];
                    points[0] = isLocal ? transform.localPosition : transform.position;
                    for (int i = 0; i < wps.Count; i++)
                        points[i + 1] = wps[i];
                    lengths = new float[points.Length];
                    for (int i = 1; i < points.Length; i++)
                        lengths[i] = lengths[i - 1] + Vector3.Distance(points[i - 1], points[i]);
                },
                f =>
                {
                    float along = lengths[lengths.Length - 1] * f;
                    int i = 1;
                    while (i < points.Length - 1 && lengths[i] < along)
                        i++;
                    Vector3 p = points[0];
                    if (points.Length > 1)
                    {
                        float segment = lengths[i] - lengths[i - 1];
                        p = points[i - 1] + (points[i] - points[i - 1]) * (segment > 0 ? (along - lengths[i - 1]) / segment : 1f);
                    }
                    if (isLocal)
                        transform.localPosition = p;
                    else
                        transform.position = p;
                });
            t.delay = delay;
            t.easeType = easeType;
            t.loops = loops;
            t.loopType = loopType;
            t.autoKill = autoKill;
            t.target = transform;
            if (!autoPlay)
                t.isPlaying = false;
            tween = t;
        }
    }
}
