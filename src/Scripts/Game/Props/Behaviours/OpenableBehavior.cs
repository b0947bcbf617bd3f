/*
 * Mirrors one upgrade flag, chosen by openToggle.upgradeIndex, onto an indicator, and lets the
 * prop be disintegrated at the cost of a DisintegratorCharge. The indicator is set with true on
 * reset and false on each Update frame. Both paths return early when either serialized field is
 * unassigned and skip the update when the world lookup yields null.
 */
using UnityEngine;

public class OpenableBehavior : PropBehaviour, IDisintegrate {
    public OpenableBehavior(PropPrototypeId id) : base(id) {
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer) {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        if (this.openToggle == null || this.openIndicator == null) {
            return;
        }
        // The pointer is fetched fresh on every call rather than cached.
        Prop* ptr = PiperMain.p.game.world.tryGet(this.propHandle, this.PropPrototypeId);
        if (ptr != null) {
            this.openIndicator.SetState((*ptr).getUpgraded(this.openToggle.upgradeIndex), true);
        }
    }

    public override unsafe void Update() {
        if (this.openToggle == null || this.openIndicator == null) {
            return;
        }
        Prop* ptr = PiperMain.p.game.world.tryGet(this.propHandle, this.PropPrototypeId);
        if (ptr != null) {
            this.openIndicator.SetState((*ptr).getUpgraded(this.openToggle.upgradeIndex), false);
        }
    }

    public void Disintegrate(InteractionMode interactionMode) {
        // Removal is queued as an input action that names this prop through a network identifier,
        // not performed here.
        PiperMain.p.game.inputActionManager.add(new DisintegrateData {
            prop = new PropNetworkIdentifier(this)
        });
    }

    public bool CanBeDisintegrated(InteractionMode interactionMode) {
        // Requires at least one charge in inventory; interactionMode does not affect the result.
        return PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.DisintegratorCharge) > 0;
    }

    public InventoryItemPrototypeId GetCost(InteractionMode interactionMode) {
        return InventoryItemPrototypeId.DisintegratorCharge;
    }

    public GameObject GetGameObject() {
        return base.gameObject;
    }

    public UpgradeToggle openToggle;

    public BaseIndicator openIndicator;
}
