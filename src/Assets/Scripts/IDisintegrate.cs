using UnityEngine;

/// <summary>
/// Something the disintegrator (and the lamp tool) can break down
/// </summary>
public interface IDisintegrate
{
    /// <summary>
    /// Queues the input action that breaks this object down
    /// </summary>
    void Disintegrate(InteractionMode interactionMode);

    /// <summary>
    /// Passing the mode lets the answer depend on which tool asks, before Disintegrate is queued.
    /// </summary>
    bool CanBeDisintegrated(InteractionMode interactionMode);

    /// <summary>
    /// The item breaking this object down takes
    /// </summary>
    InventoryItemPrototypeId GetCost(InteractionMode interactionMode);

    GameObject GetGameObject();
}
