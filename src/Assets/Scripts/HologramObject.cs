/*
 * Recolours every mesh under this object with one of two materials chosen by a boolean state, and
 * shows or hides the object by toggling its GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class HologramObject : MonoBehaviour
{
    public Material correctMaterial, wrongMaterial;

    private MeshRenderer[] myRenderers;

    bool state = true;

    public void HologramVisibility(bool visible)
    {
        gameObject.SetActive(visible);
    }




    public void SetState(bool newState)
    {


        // State starts true, so a first call with true repaints nothing; only a change of value
        // triggers the child-renderer scan.
        if (state != newState)
        {
            state = newState;
            UpdateMaterials(state);
        }

    }

    void UpdateMaterials(bool greenState)
    {
        myRenderers = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer meshRenderer in myRenderers)
        {
            List<Material> materials = new List<Material>();
            meshRenderer.GetMaterials(materials);
            for (int i = 0; i < materials.Count; i++)
            {
                materials[i] = greenState ? correctMaterial : wrongMaterial;
            }
            meshRenderer.SetMaterials(materials);
        }
    }



}
