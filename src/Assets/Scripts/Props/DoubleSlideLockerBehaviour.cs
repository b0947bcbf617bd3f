/*
 * Binds plain PropBehaviour to the DoubleSlideLocker prototype, adding nothing else.
 */
using UnityEngine;

public class DoubleSlideLockerBehaviour : PropBehaviour
{
    public DoubleSlideLockerBehaviour() : base(PropPrototypeId.DoubleSlideLocker)
    {
    }
}
