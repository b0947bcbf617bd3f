/// <summary>
/// Monitor dome prop using MultiPartCollectable's behaviour unchanged.
/// </summary>
public class MonitorDomeBehaviour : MultiPartCollectable
{
    public MonitorDomeBehaviour() : base(PropPrototypeId.MonitorDome)
    {
    }
}
