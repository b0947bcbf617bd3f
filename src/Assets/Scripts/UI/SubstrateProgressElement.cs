/*
 * Shows a HUD row for substrate progress that starts hidden and slides in or out through the
 * "offscreen" class when SetVisible toggles it. Each UpdateElement call rewrites the row's key,
 * value text, tint and pulse from the world state. A ready flag kept between calls makes the value
 * flash only on the update where substrates first become available.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class SubstrateProgressElement : IconStatusRowElement
{
    private static readonly Color ReadyColor = new Color(0.35f, 0.65f, 0.95f);
    private static readonly Color NotReadyColor = new Color(0.5f, 0.5f, 0.5f, 0.6f);
    private static readonly Color AccentColor = new Color(0.459f, 0.722f, 0.796f);

    /// <summary>
    /// Shared by all instances and filled on first use, so each icon asset is loaded from Resources
    /// at most once.
    /// </summary>
    private static VectorImage _diamondImage;
    private static VectorImage _diamondOutlineImage;
    /// <summary>
    /// Readiness from the previous UpdateElement call, used to detect the change from not ready to
    /// ready.
    /// </summary>
    private bool _wasReady;

    public SubstrateProgressElement()
        : base(LoadDiamond(), LoadDiamondOutline(), "substrate-diamond-icon")
    {
        AddToClassList("substrate-progress");
        AddToClassList("offscreen");
        style.display = DisplayStyle.None;

        keyLabel.text = "SUBSTRATE";
        icon.SetTint(NotReadyColor);
        icon.SetRingTint(ReadyColor);
        SetAccentColor(AccentColor);
    }

    private static VectorImage LoadDiamond()
    {
        return _diamondImage ??= Resources.Load<VectorImage>("Icons/substrate_diamond");
    }

    private static VectorImage LoadDiamondOutline()
    {
        return _diamondOutlineImage ??= Resources.Load<VectorImage>("Icons/substrate_diamond_outline");
    }

    public void SetVisible(bool visible)
    {
        bool wasVisible = style.display == DisplayStyle.Flex;
        style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
        if (visible && !wasVisible)
        {
            // Removing the class is deferred by 50 ms, so it takes effect after the switch to Flex
            // rather than in the same step.
            schedule.Execute(() => { RemoveFromClassList("offscreen"); }).StartingIn(50);
        }
        else if (!visible && wasVisible)
        {
            AddToClassList("offscreen");
        }
        // Hiding also stops the pulse, which UpdateElement turns back on whenever substrates are
        // ready.
        if (!visible) icon.SetPulsing(false);
    }

    public void UpdateElement(World world)
    {
        bool isReady = PropLogic.getAvailableSubstrates(world) > 0;
        // From 8 claimed substrates upward the key reads "SHARDS"; at 7 it still reads
        // "SUBSTRATE".
        keyLabel.text = world.data.goalData.substratesClaimed >= 8 ? "SHARDS" : "SUBSTRATE";
        // Priority order: READY when any substrate is available, then HALTED, otherwise the
        // compact countdown to the next one.
        valueLabel.text = isReady ? "READY"
                        : PropLogic.IsSubstrateHalted(world) ? "HALTED"
                        : Utils.formatSecondsAsTimeCompact(PropLogic.GetSecondsUntilNextSubstrate(world));

        icon.SetTint(isReady ? ReadyColor : NotReadyColor);
        icon.SetPulsing(isReady);

        if (isReady && !_wasReady)
        {
            FlashValue();
        }
        _wasReady = isReady;
    }

    public class UxmlFactory : UxmlFactory<SubstrateProgressElement>
    {
    }
}
