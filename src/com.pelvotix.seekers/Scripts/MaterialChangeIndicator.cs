/*
 * Swaps a MeshRenderer's material between onMaterial and offMaterial as the indicator turns on and
 * off. It replaces either the main material or one slot chosen by materialIndex.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialChangeIndicator : BaseIndicator
{

    private MeshRenderer _stateRenderer;
    /// <summary>
    /// -1 replaces the main material; any other value picks one slot and must be below the slot
    /// count, e.g. 1 on a two-material renderer replaces the second.
    /// </summary>
    public int materialIndex = -1;
    public Material onMaterial;
    public Material offMaterial;
    public GameObject target;

    protected override void Initialize()
    {
        Debug.Assert(target != null, "MaterialChangeIndicators require a target with a MeshRenderer");
        // The renderer is looked up on target here; the asserts only report a missing target or
        // renderer.
        _stateRenderer = target.GetComponent<MeshRenderer>();
        Debug.Assert(_stateRenderer != null, "MaterialChangeIndicator on " + base.name + " require a target with a MeshRenderer");
    }

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);
        if (materialIndex == -1)
        {
            // Setting .material replaces only the first slot.
            _stateRenderer.material = onMaterial;
        }
        else
        {
            List<Material> materials = new List<Material>();
            _stateRenderer.GetMaterials(materials);
            // The other slots are written back unchanged.
            materials[materialIndex] = onMaterial;
            _stateRenderer.SetMaterials(materials);
        }
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);
        if (materialIndex == -1)
        {
            _stateRenderer.material = offMaterial;
        }
        else
        {
            List<Material> materials = new List<Material>();
            _stateRenderer.GetMaterials(materials);
            materials[materialIndex] = offMaterial;
            _stateRenderer.SetMaterials(materials);
        }
    }
}
