/// <summary>
/// Area fluid source behaviour bound to the AreaFluidSourceAether prototype id, adding nothing
/// else.
/// </summary>
public class AreaFluidSourceAetherBehaviour : AreaFluidSourceBehaviour
{
    public AreaFluidSourceAetherBehaviour() : base(PropPrototypeId.AreaFluidSourceAether)
    {
    }
}
