public struct CollectPartData
{
    public static implicit operator InputAction(CollectPartData data)
    {
        return new InputAction { type = InputActionType.CollectPart, data = new InputActionData { collectPart = data } };
    }

    public PropNetworkIdentifier prop;
    public int partIndex;
}
public struct RequestFishData
{
    public static implicit operator InputAction(RequestFishData data)
    {
        return new InputAction { type = InputActionType.RequestFish, data = new InputActionData { requestFish = data } };
    }
}

public struct SlotCrafterChangeRecipeData
{
    public static implicit operator InputAction(SlotCrafterChangeRecipeData data)
    {
        return new InputAction
        {
            type = InputActionType.SlotCrafterChangeRecipe,
            data = new InputActionData { slotCrafterChangeRecipe = data }
        };
    }

    public PropNetworkIdentifier prop;
    public int recipe;
}

public struct SlotCrafterSlotInteractionData
{
    public static implicit operator InputAction(SlotCrafterSlotInteractionData data)
    {
        return new InputAction
        {
            type = InputActionType.SlotCrafterSlotInteraction,
            data = new InputActionData { slotCrafterSlotInteraction = data }
        };
    }

    public PropNetworkIdentifier prop;
    public int slotIndex;
}

public struct SlotCrafterSuperSlotInteractionData
{
    public static implicit operator InputAction(SlotCrafterSuperSlotInteractionData data)
    {
        return new InputAction
        {
            type = InputActionType.SlotCrafterSuperSlotInteraction,
            data = new InputActionData { slotCrafterSuperSlotInteraction = data }
        };
    }

    public PropNetworkIdentifier prop;
}


public struct PlacePropData
{
    public static implicit operator InputAction(PlacePropData data)
    {
        return new InputAction { type = InputActionType.PlaceProp, data = new InputActionData { placeProp = data } };
    }

    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;
}

public struct PlacePropUsingItemData
{
    public static implicit operator InputAction(PlacePropUsingItemData data)
    {
        return new InputAction
            { type = InputActionType.PlacePropUsingItem, data = new InputActionData { placePropUsingItem = data } };
    }

    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;
}

public struct BuyItemData
{
    public static implicit operator InputAction(BuyItemData data)
    {
        return new InputAction { type = InputActionType.BuyItem, data = new InputActionData { buyItem = data } };
    }

    public InventoryItemPrototypeId itemToBuy;
}

public struct PlacePropWithCostData
{
    public static implicit operator InputAction(PlacePropWithCostData data)
    {
        return new InputAction
            { type = InputActionType.PlacePropWithCost, data = new InputActionData { placePropWithCost = data } };
    }

    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;
}

public struct RemovePropWithCraftCostRefundData
{
    public static implicit operator InputAction(RemovePropWithCraftCostRefundData data)
    {
        return new InputAction
        {
            type = InputActionType.RemovePropWithCraftCostRefund,
            data = new InputActionData { removePropWithCraftCostRefund = data }
        };
    }

    public PropNetworkIdentifier prop;
}


public struct CollectMakerOutputData
{
    public static implicit operator InputAction(CollectMakerOutputData data)
    {
        return new InputAction
            { type = InputActionType.CollectMakerOutput, data = new InputActionData { collectMakerOutput = data } };
    }

    public PropNetworkIdentifier prop;
}

public struct InsertMakerInputData
{
    public static implicit operator InputAction(InsertMakerInputData data)
    {
        return new InputAction
            { type = InputActionType.InsertMakerInput, data = new InputActionData { insertMakerInput = data } };
    }

    public PropNetworkIdentifier prop;
}
public struct CollectCollectableData
{
    public static implicit operator InputAction(CollectCollectableData data)
    {
        return new InputAction
            { type = InputActionType.CollectCollectable, data = new InputActionData { collectCollectable = data } };
    }

    public PropNetworkIdentifier prop;
}

public unsafe struct PropNetworkIdentifier
{
    public PropNetworkIdentifier(Prop* prop)
    {
        if (prop == null)
        {
            propPrototypeId = PropPrototypeId.None;
            position = Vec3f.INVALID;
            return;
        }

        propPrototypeId = prop->prototypeId;
        position = prop->position;
    }

    public PropNetworkIdentifier(PropBehaviour prop)
    {
        if (prop == null)
        {
            propPrototypeId = PropPrototypeId.None;
            position = Vec3f.INVALID;
            return;
        }

        propPrototypeId = prop.PropPrototypeId;
        position = (Vec3f)prop.transform.position;
    }

    public readonly Prop* tryGet(World world)
    {
        for (var i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);

            if (prop->slabHeader.allocated && prop->prototypeId == propPrototypeId &&
                prop->position.Equals(position))
            {
                return prop;
            }
        }

        return null;
    }

    public PropPrototypeId propPrototypeId;
    public Vec3f position;
}

public unsafe struct NodeNetworkIdentifier
{
    public NodeNetworkIdentifier(World world, Node* node)
    {
        if (node == null)
        {
            propNetworkIdentifier = new PropNetworkIdentifier((Prop*)null);
            nodeIndex = -1;
            return;
        }

        var owner = world.get(node->owner);
        propNetworkIdentifier = new PropNetworkIdentifier(owner);
        nodeIndex = node->indexInOwner;
    }

    public Node* tryGet(World world)
    {
        var propData = propNetworkIdentifier.tryGet(world);
        if (propData == null)
        {
            return null;
        }

        return world.tryGet(propData->getNode(nodeIndex));
    }

    public PropNetworkIdentifier propNetworkIdentifier;
    public int nodeIndex;
}
