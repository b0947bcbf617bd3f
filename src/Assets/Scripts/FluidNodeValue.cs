/// <summary>
/// Pairs an integer value with an integer order.
/// </summary>
public struct FluidNodeValue {
    
    public int value;
    public int order;

    public FluidNodeValue(int value, int order) {
        this.value = value;
        this.order = order;
    }
}
