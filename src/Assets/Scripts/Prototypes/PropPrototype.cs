using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The static description of a kind of prop, built once by <see cref="PropPrototypes"/> from its builder and prefab.
/// </summary>
public class PropPrototype
{
    public PropPrototypeId id;
    public InventoryItemPrototypeId itemId;
    public int craftCost;
    /// <summary>
    /// Unless a builder sets another item, craftCost is counted in this item.
    /// </summary>
    public InventoryItemPrototypeId craftCostItemId = InventoryItemPrototypeId.Obtainium;
    public string name;
    public string description;
    /// <summary>
    /// Starts empty rather than null, so it can be used as a string without a null check.
    /// </summary>
    public string descriptiveType = "";
    public int tier;
    /// <summary>
    /// Both lists start empty and are never null, so prototypes with no nodes or slots can be
    /// looped over as they are.
    /// </summary>
    public List<NodePrototype> nodes = new List<NodePrototype>();
    public List<UpgradeSlotPrototype> upgradeSlots = new List<UpgradeSlotPrototype>();
    public PropBehaviour prefab;
    public PropBounds bounds;
    public Mesh wireframeTriangleMesh;
    public ComplexPolygonMesh wireframeComplexMesh;
}

public class NodePrototype
{
    public bool dependsOnNode0;
    public List<ConnectionPointPrototype> connections = new List<ConnectionPointPrototype>();
}

public class ConnectionPointPrototype
{
    public PipeType pipeType;
    public ConnectionPointType connectionType;
    public FluidPrototypeId staticItemType;
    public Vector3 positionRelativeToProp;
    public Vector3 directionRelativeToProp;
}

public class UpgradeSlotPrototype
{
    public InventoryItemPrototypeId itemType;
    public string desc;
    public int group;
    public int itemQuantity;
    public string upgradeName;
    public ResearchId researchId;
}

/// <summary> Axis-aligned bounds of a prop in its own space. </summary>
public struct PropBounds
{
    public float xMin, xMax, yMin, yMax, zMin, zMax;

    /// <summary> An empty (inverted) box that the first expand() snaps to its point. </summary>
    public static PropBounds initial()
    {
        return new PropBounds
        {
            xMin = float.PositiveInfinity, xMax = float.NegativeInfinity,
            yMin = float.PositiveInfinity, yMax = float.NegativeInfinity,
            zMin = float.PositiveInfinity, zMax = float.NegativeInfinity,
        };
    }

    /// <summary>
    /// After initial(), the first call sets min and max to that point, giving a zero-size box. If
    /// expand() is never called, every min stays above its max.
    /// </summary>
    public void expand(Vector3 p)
    {
        xMin = Mathf.Min(xMin, p.x);
        xMax = Mathf.Max(xMax, p.x);
        yMin = Mathf.Min(yMin, p.y);
        yMax = Mathf.Max(yMax, p.y);
        zMin = Mathf.Min(zMin, p.z);
        zMax = Mathf.Max(zMax, p.z);
    }
}
