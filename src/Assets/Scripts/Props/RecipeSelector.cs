using UnityEngine;

/// <summary>
/// A vending machine button that selects the recipe (the item bought) of its machine.
/// </summary>
public class RecipeSelector : MonoBehaviour
{
    /// <summary>
    /// A public field, so Unity serializes it and a recipe set in the editor is saved with the
    /// object.
    /// </summary>
    public InventoryItemPrototypeId ownerRecipe;

    public void setOwnerRecipe(InventoryItemPrototypeId recipe)
    {
        ownerRecipe = recipe;
    }
}
