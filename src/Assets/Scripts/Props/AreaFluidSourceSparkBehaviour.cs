/// <summary>
/// Area fluid source prop behaviour bound to the AreaFluidSourceSpark prototype.
/// </summary>
public class AreaFluidSourceSparkBehaviour : AreaFluidSourceBehaviour
{
	public AreaFluidSourceSparkBehaviour () : base (PropPrototypeId.AreaFluidSourceSpark) { }
}
