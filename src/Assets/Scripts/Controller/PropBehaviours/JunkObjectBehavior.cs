/*
 * Junk prop that can be disintegrated for an item cost and shows one of several meshes chosen by
 * its prop data. CanBeDisintegrated and GetCost read the needed item from the prop's junk data.
 * Disintegrate only queues a request on the input action manager and doesn't change the world
 * itself.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class JunkObjectBehavior : PropBehaviour, IDisintegrate
{
    [FormerlySerializedAs("givenItem")] public InventoryItemPrototypeId editorOnly_givenItem;
    [FormerlySerializedAs("neededItem")] public InventoryItemPrototypeId editorOnly_neededItem;
    
    public Mesh[] meshes;
    [FormerlySerializedAs("meshIndex")] public int editorOnly_meshIndex;

    public JunkObjectBehavior() : base(PropPrototypeId.JunkObject)
    {
    }
    
    #region disintegratable

    public void Disintegrate(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new DisintegrateData
        {
            prop = new PropNetworkIdentifier(this),
        });
    }

    public unsafe bool CanBeDisintegrated(InteractionMode interactionMode)
    {
        InventoryItemPrototypeId neededItem = propHandle.p->data.junk.neededItem;
        // No needed item means disintegration is free; otherwise at least one of it must be in the
        // inventory. The interaction mode is not consulted.
        return neededItem == InventoryItemPrototypeId.None || PiperMain.p.game.world.data.inventory.getCount(neededItem) > 0;
    }

    /// <summary>
    /// None here means no cost.
    /// </summary>
    public unsafe InventoryItemPrototypeId GetCost(InteractionMode interactionMode)
    {
        return propHandle.p->data.junk.neededItem;
    }
    
    public GameObject GetGameObject()
    {
        return gameObject;
    }
    
    
    #endregion
    
    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        var meshIndex = propHandle.p->data.junk.meshIndex;
        var meshFilter = GetComponent<MeshFilter>();
        // The meshIndex stored in the prop data must fall within the meshes array.
        meshFilter.mesh = meshes[meshIndex];
    }
}
