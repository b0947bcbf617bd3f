using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Variant of IconStatusRowElement for a single sector. Reveals the row with a
/// pop on the icon the first time it is updated and flashes the value on every
/// subsequent level increase. Used by the Progression page.
/// </summary>
public class SectorRowElement : IconStatusRowElement
{
    private static readonly Color ZeroLevelColor = new Color(0.5f, 0.5f, 0.5f, 0.6f);

    /// <summary>
    /// At or above this level the header reads "MAX" with an empty value, and no countdown is
    /// shown.
    /// </summary>
    private const int MAX_LEVEL = 7;

    // Shared across row instances; loaded once on first use.
    private static VectorImage _hexImage;
    private static VectorImage _hexOutlineImage;

    public readonly SectorId sector;
    private readonly Label _hexMonogram;
    private readonly Color _sectorColor;
    /// <summary>
    /// -1 means the row has never been synced. UpdateRow uses it to pick the reveal path, and
    /// ResetForRespawn sets it back.
    /// </summary>
    private int _lastLevel = -1;

    public SectorRowElement(SectorId sector)
        : base(LoadHex(), LoadHexOutline(), "sector-hex-icon")
    {
        this.sector = sector;

        _sectorColor = Constants.sectorColors.TryGetValue(sector, out var c) ? c : Color.gray;
        icon.AddToClassList("discoverable");
        // Level 0 reads as off/dim; level 1+ takes the sector colour in UpdateRow.
        icon.SetTint(ZeroLevelColor);
        // Row-local accent ring carries the sector colour regardless of level.
        icon.SetRingTint(_sectorColor);
        icon.tooltip = Constants.sectorNames[(int)sector];

        // Needs a non-empty sector name, because Substring(0, 1) throws on an empty string. Starts
        // at level 0 to match the dim tint.
        _hexMonogram = new Label(Constants.sectorNames[(int)sector].Substring(0, 1) + "0");
        _hexMonogram.AddToClassList("sector-hex-monogram");
        icon.IconElement.Add(_hexMonogram);

        // Collapsed at rest; auto-reveal animation removes this the first time
        // the row materialises.
        box.AddToClassList("collapsed");
        // Display is forced off as well as collapsed, so the box takes no layout space until the
        // first update.
        box.style.display = DisplayStyle.None;

        SetAccentColor(_sectorColor);

        // Hidden until the first update reveals the row.
        style.display = DisplayStyle.None;
    }

    private static VectorImage LoadHex() =>
        _hexImage ?? (_hexImage = Resources.Load<VectorImage>("Icons/sector_hex"));

    private static VectorImage LoadHexOutline() =>
        _hexOutlineImage ?? (_hexOutlineImage = Resources.Load<VectorImage>("Icons/sector_hex_outline"));

    /// <summary>
    /// Drives all visual updates for this sector row.
    /// The first call after construction or respawn reveals the row;
    /// later calls flash the value when the level increases.
    /// </summary>
    public void UpdateRow(int level, ulong nextLevelUpTick, int lastEffort, ulong currentTick, bool shouldPulse)
    {
        // Read before _lastLevel is overwritten at the end of this method.
        bool firstSyncForRow = _lastLevel < 0;
        string label = Constants.sectorNames[(int)sector].ToUpper();

        // Header row: cost + countdown
        if (level >= MAX_LEVEL)
        {
            keyLabel.text = label + " — MAX";
            valueLabel.text = "";
        }
        else
        {
            keyLabel.text = $"{label} {level} -> {level + 1}";
            // Either a ulong.MaxValue deadline or zero effort means no level-up is coming.
            if (nextLevelUpTick == ulong.MaxValue || lastEffort == 0)
            {
                valueLabel.text = "HALTED";
            }
            else
            {
                // Clamped at 0 because unsigned subtraction would wrap if the tick is already
                // past. For example, next 100 and current 120 gives 0, not about 1.8e19.
                ulong ticksLeft = nextLevelUpTick > currentTick ? nextLevelUpTick - currentTick : 0;
                // For example, 300 ticks at 60 ticks per second gives 5 seconds.
                double secondsLeft = ticksLeft / (double)Constants.TICKS_PER_SECOND;
                valueLabel.text = Utils.formatSecondsAsTimeCompact(secondsLeft);
            }
        }

        // Icon content: 2-char monogram reflects current level
        icon.tooltip = $"{Constants.sectorNames[(int)sector]} — LV {level}";
        // Uses the upper-cased label, so the letter is always a capital. Levels of 10 or more give
        // three characters.
        _hexMonogram.text = label.Substring(0, 1) + level.ToString();

        // Icon tint: gray at level 0, sector colour at level 1+
        icon.SetTint(level > 0 ? _sectorColor : ZeroLevelColor);

        // Auto-reveal on first sync for the row only; it stays revealed until respawn.
        if (firstSyncForRow)
        {
            // The row and box are shown first, and the class is removed 50 ms later. The box is
            // then laid out collapsed before it expands.
            style.display = DisplayStyle.Flex;
            box.style.display = DisplayStyle.Flex;
            schedule.Execute(() =>
            {
                box.RemoveFromClassList("collapsed");
                icon.AddToClassList("discovered");
            }).StartingIn(50);
            // A first sync pops the icon instead of flashing the value, whatever the level.
            icon.FlashPop();
        }
        else if (level > _lastLevel)
        {
            // Subsequent lv-up: flash the value
            FlashValue();
        }

        // Stored after the comparison above, so the next call compares against this level.
        _lastLevel = level;
        icon.SetPulsing(shouldPulse);
    }

    /// <summary>
    /// Called on respawn. Hides the row again so it re-animates on the next update.
    /// </summary>
    public void ResetForRespawn()
    {
        box.AddToClassList("collapsed");
        box.style.display = DisplayStyle.None;
        style.display = DisplayStyle.None;
        icon.RemoveFromClassList("discovered");
        _lastLevel = -1;
        icon.SetPulsing(false);
    }
}
