/*
 * Small source prop behaviour with an editor-set fluid type, defaulting to FixFoam, that exposes
 * its prop handle.
 */
using UnityEngine;

public class SourceSmallBehaviour : PropBehaviour
{
    /// <summary>
    /// Still loads values saved under the field name "fluidType".
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("fluidType")]
    public FluidPrototypeId editorOnly_fluidType = FluidPrototypeId.FixFoam;

    public SourceSmallBehaviour()
         : base(PropPrototypeId.SourceSmall)
    {
    }

    public PropHandle GetHandle()
    {
        return propHandle;
    }
}
