/*
 * Flashes a Light by tweening a cached intensity from the light's starting value to zero and
 * copying it onto the light each frame; Flash replays one reusable tween.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TweenLightIntensity : MonoBehaviour
{
    Light flasher;
    public float falloffTime = .5f;
    public Ease ease = Ease.OutQuad;
    private Tween tween;
    private float intensity = 1f;
    private float startingIntensity;
    List<int> triggers;

    void Awake()
    {
        triggers = new List<int>();
        flasher = GetComponent<Light>();
        startingIntensity = flasher.intensity;
        flasher.intensity = 0f;
        tween = DOTween.To(x => intensity = x, startingIntensity, 0f, falloffTime);
        tween.SetEase(ease);
        // Kept after completion so Flash can rewind and replay it.
        tween.SetAutoKill(false);
        tween.Play();
    }

    public void Flash(int trigger)
    {
        // Ids toggle: Flash(3) flashes, a second Flash(3) only clears it, and a third flashes
        // again.
        if(triggers.Contains(trigger))
        {
            triggers.Remove(trigger);
            return;
        }

        tween.Rewind();
        tween.PlayForward();
        triggers.Add(trigger);
    }


    // Update is called once per frame
    void Update()
    {
        flasher.intensity = intensity;
    }
}
