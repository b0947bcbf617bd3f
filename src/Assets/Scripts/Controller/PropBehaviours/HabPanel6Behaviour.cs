/// <summary>
/// Habitat panel with no behaviour beyond PropBehaviour and its prototype id.
/// </summary>
public class HabPanel6Behaviour : PropBehaviour
{
    public HabPanel6Behaviour() : base(PropPrototypeId.HabPanel6)
    {
    }
}
