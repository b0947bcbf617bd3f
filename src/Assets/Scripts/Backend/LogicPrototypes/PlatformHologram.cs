/*
 * Swaps the material on every child MeshRenderer, inactive ones included, between an error look
 * and a normal look. Landing and strip are only held as references.
 */
using UnityEngine;

public class PlatformHologram: MonoBehaviour
{

    public GameObject landing;
    public GameObject strip;

    
    public Material goodMaterial;
    public Material errorMaterial;

    private MeshRenderer[] renderers;
    public void Awake()
    {
        this.renderers = this.GetComponentsInChildren<MeshRenderer>(true);
    }

    public void setError(bool error)
    {
        foreach (MeshRenderer meshRenderer in renderers)
        {
            meshRenderer.material = error ? errorMaterial : goodMaterial;
        }
    }
}
