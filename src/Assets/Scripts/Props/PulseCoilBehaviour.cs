/*
 * MultiPartCollectable behaviour bound to the PulseCoil prototype id, with nothing added.
 */
using UnityEngine;

public class PulseCoilBehaviour : MultiPartCollectable
{
    public PulseCoilBehaviour() : base(PropPrototypeId.PulseCoil)
    {
    }
}
