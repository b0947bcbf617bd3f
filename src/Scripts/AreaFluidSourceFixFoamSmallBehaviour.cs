/// <summary>
/// Area fluid source behaviour bound to the AreaFluidSourceFixFoamSmall prototype id, adding
/// nothing else.
/// </summary>
public class AreaFluidSourceFixFoamSmallBehaviour : AreaFluidSourceBehaviour
{
    public AreaFluidSourceFixFoamSmallBehaviour() : base(PropPrototypeId.AreaFluidSourceFixFoamSmall)
    {
    }
}
