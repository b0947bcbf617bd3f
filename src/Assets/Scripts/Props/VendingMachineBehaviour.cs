/*
 * Refreshes a vending machine's recipe buttons and visuals only once every 12 ticks, with a
 * per-object offset so that machines spread their refreshes across different ticks.
 */
using UnityEngine;

public class VendingMachineBehaviour : PropBehaviour, IAmMovable
{
    public VendingMachineBehaviour() : base(PropPrototypeId.VendingMachine) { }

    public override unsafe void Update()
    {
        ulong refreshPeriod = 12;
        // For example, an entity id of 29 gives a jitter of 5, so this machine refreshes on ticks
        // 5, 17, 29 and so on.
        ulong jitter = EntityId.ToULong(gameObject.GetEntityId()) % refreshPeriod;

        if ((PiperMain.p.game.world.data.currentTick % refreshPeriod) != jitter)
            return;

        if (PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId.VendingMachine) == null)
            return;

        foreach (RecipeSelector recipeSelector in recipeButtons)
            recipeSelector.setOwnerRecipe(InventoryItemPrototypeId.None);

        updateVisualisation();
    }

    public RecipeSelector[] recipeButtons;

    public PropHandle GetHandle() { return propHandle; }
    public GameObject GetGameObject() { return gameObject; }
}
