/*
 * Displays an item or fluid icon loaded as a vector image from Resources, tinted with the
 * prototype's colour. When no image exists, the element falls back to a solid block of that
 * colour. Loaded images are held in static caches shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class IconElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<IconElement, UxmlTraits> { }

    private static readonly Dictionary<InventoryItemPrototypeId, VectorImage> ItemIconCache = new();
    private static readonly Dictionary<FluidPrototypeId, VectorImage> FluidIconCache = new();

    public IconElement()
    {
        AddToClassList("icon-element");
    }

    public void SetItem(InventoryItemPrototypeId id)
    {
        InventoryItemPrototype proto = InventoryItemPrototypes.instance[id];
        // Items use the prototype's color while fluids use hudColor; both go through the same
        // ApplyIcon.
        ApplyIcon(LoadItemIcon(id), proto.color);
    }

    public void SetFluid(FluidPrototypeId id)
    {
        FluidPrototype proto = FluidPrototypes.instance[id];
        ApplyIcon(LoadFluidIcon(id), proto.hudColor);
    }

    private void ApplyIcon(VectorImage image, Color tint)
    {
        if (image != null)
        {
            style.backgroundImage = new StyleBackground(image);
            style.unityBackgroundImageTintColor = tint;
            // Each branch clears what the other branch sets, so an element switching between an
            // image and the fallback keeps no leftover background.
            style.backgroundColor = StyleKeyword.Null;
            RemoveFromClassList("icon-element--fallback");
        }
        else
        {
            style.backgroundImage = StyleKeyword.Null;
            // With no image, the tint becomes a plain background colour and the fallback class
            // lets the stylesheet shape it.
            style.backgroundColor = tint;
            AddToClassList("icon-element--fallback");
        }
    }

    private static VectorImage LoadItemIcon(InventoryItemPrototypeId id)
    {
        if (ItemIconCache.TryGetValue(id, out var cached))
            return cached;

        // The path comes from the lowercased id name, so a value named Water loads
        // Icons/Fluids/icon-water.
        var svg = Resources.Load<VectorImage>("Icons/Items/icon-" + id.ToString().ToLower());
        // A null result is cached as well, so a missing icon is looked up only once and every
        // later call takes the fallback.
        ItemIconCache[id] = svg;
        return svg;
    }

    private static VectorImage LoadFluidIcon(FluidPrototypeId id)
    {
        if (FluidIconCache.TryGetValue(id, out var cached))
            return cached;

        var svg = Resources.Load<VectorImage>("Icons/Fluids/icon-" + id.ToString().ToLower());
        FluidIconCache[id] = svg;
        return svg;
    }
}
