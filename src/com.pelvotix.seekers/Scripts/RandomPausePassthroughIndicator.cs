/*
 * Turning on waits a random delay before it passes the on state to the children, while turning off
 * reaches them at once.
 */
using UnityEngine;

public class RandomPausePassthroughIndicator : BaseIndicator
{
    public float minInterval = 0.5f;
    public float maxInterval = 0.75f;
    private float _nextOnEvent = -1f;
    
    protected override void SetStateOn(bool skip = false)
    {
        // The children are not told here; Update does that once the delay has passed.
        _nextOnEvent = Time.time + Random.Range(minInterval, maxInterval);
    }

    protected override void SetStateOff(bool skip = false)
    {
        _nextOnEvent = -1f;
        // Off always reaches the children animated, whatever skip was passed.
        base.SetStateOff(false);
    }

    void Update()
    {
        if (_nextOnEvent > -1f && _nextOnEvent < Time.time)
        {
            // This runs every frame after the delay, but the children ignore repeated values.
            SetChildrenState(true);
        }
    }
}
