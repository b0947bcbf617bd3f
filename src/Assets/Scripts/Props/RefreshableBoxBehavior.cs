/*
 * Player-built refreshable loot behaviour bound to the RefreshableBox prototype id.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class RefreshableBoxBehavior : PlayerBuiltRefreshableLootBehavior
{
    public RefreshableBoxBehavior() : base(PropPrototypeId.RefreshableBox) {
    }
}
