/*
 * Player-built refreshable loot behaviour bound to the RefreshableTank prototype id.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class RefreshableTankBehavior : PlayerBuiltRefreshableLootBehavior
{
    public RefreshableTankBehavior() : base(PropPrototypeId.RefreshableTank) {
    }
}
