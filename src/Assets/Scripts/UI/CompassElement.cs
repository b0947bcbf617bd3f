/*
 * Draws a horizontal compass strip showing four lettered headings and an optional marker for one
 * fixed world point, each placed by its angle from the player's facing. The constructor builds the
 * child labels and a line of ten segments once. UpdateElement is then called with the player's
 * transform to reposition, fade or hide them.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class CompassElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<CompassElement> { }

    /// <summary>
    /// Total arc the strip spans. Anything more than half of this (90°) to either side of the
    /// player's yaw is hidden.
    /// </summary>
    const float VisibleDegrees = 180f;

    /// <summary>
    /// Heading letters with their yaw in degrees, clockwise from world +Z as in Unity's
    /// eulerAngles.y. _dirLabels is indexed in this same order.
    /// </summary>
    static readonly (string label, float yaw)[] Directions =
    {
        ("F", 0f),
        ("S", 90f),
        ("A", 180f),
        ("P", 270f)
    };

    readonly Label[] _dirLabels;
    readonly Label _substrateMarker;
    /// <summary>
    /// World point the marker tracks. Only x and z affect the result, since the bearing comes from
    /// Atan2 on the horizontal offset.
    /// </summary>
    UnityEngine.Vector3 SubstrateMakerPosition = new Vector3(-106f, 0f, 81f);

    public CompassElement()
    {
        AddToClassList("compass");
        style.overflow = Overflow.Hidden;
        style.position = Position.Relative;

        _dirLabels = new Label[Directions.Length];
        for (int i = 0; i < Directions.Length; i++)
        {
            var label = new Label { text = Directions[i].label };
            label.AddToClassList("compass-dir");
            label.style.position = Position.Absolute;
            Add(label);
            _dirLabels[i] = label;
        }

        _substrateMarker = new Label { text = "*" };
        _substrateMarker.AddToClassList("compass-marker");
        _substrateMarker.style.position = Position.Absolute;
        _substrateMarker.style.display = DisplayStyle.None;
        Add(_substrateMarker);

        var line = new VisualElement();
        line.AddToClassList("compass-line");
        // Symmetric suffixes give the ten segments classes running from 1 at the ends to 5 in the
        // middle, so the stylesheet can style each by its distance from the centre.
        int[] opacityClasses = { 1, 2, 3, 4, 5, 5, 4, 3, 2, 1 };
        foreach (var cls in opacityClasses)
        {
            var seg = new VisualElement();
            seg.AddToClassList("compass-line-seg");
            seg.AddToClassList($"compass-line-seg-{cls}");
            line.Add(seg);
        }
        Add(line);
    }

    public void UpdateElement(Transform playerTransform, bool showSubstrate)
    {
        float yaw = playerTransform.eulerAngles.y;
        // Uses the laid-out width, so positions follow the element's current size. The strip's
        // centre stands for the player's heading.
        float halfWidth = resolvedStyle.width / 2f;

        for (int i = 0; i < Directions.Length; i++)
        {
            // Signed shortest angle in -180..180, e.g. yaw 350 to F at 0 gives +10. With width 200
            // and delta 45: normalized 0.5, left = 100 + 0.5*100 = 150, opacity = 1 - 0.5*0.85 =
            // 0.575. At exactly ±90 the label is hidden.
            float delta = Mathf.DeltaAngle(yaw, Directions[i].yaw);
            float normalized = Mathf.Abs(delta) / (VisibleDegrees / 2f);
            bool visible = normalized < 1f;

            _dirLabels[i].style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
            if (visible)
            {
                _dirLabels[i].style.left = halfWidth + delta / (VisibleDegrees / 2f) * halfWidth;
                _dirLabels[i].style.opacity = 1f - normalized * 0.85f;
            }
        }

        if (showSubstrate)
        {
            var toSubstrate = SubstrateMakerPosition - playerTransform.position;
            // Atan2(x, z) measures clockwise from +Z, the same convention as the heading labels.
            // It returns -180..180, which is shifted below to 0..360.
            var substrateYaw = Mathf.Atan2(toSubstrate.x, toSubstrate.z) * Mathf.Rad2Deg;
            if (substrateYaw < 0f)
            {
                substrateYaw += 360f;
            }

            float markerDelta = Mathf.DeltaAngle(yaw, substrateYaw);
            float normalized = Mathf.Abs(markerDelta) / (VisibleDegrees / 2f);
            bool visible = normalized < 1f;

            _substrateMarker.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
            if (visible)
            {
                _substrateMarker.style.left = halfWidth + markerDelta / (VisibleDegrees / 2f) * halfWidth;
                _substrateMarker.style.opacity = 1f - normalized * 0.85f;
            }
        }
        else
        {
            // Hidden explicitly so a marker shown on an earlier call does not linger.
            _substrateMarker.style.display = DisplayStyle.None;
        }
    }
}
