using UnityEngine;

/// <summary>
/// Marks a renderer of a door, panel or server frame that takes the colour of the sector it belongs to.
/// </summary>
public class DoorSectorMaterialChanger : MonoBehaviour
{
    public void SetMaterial(Material sectorMaterial)
    {
        // Needs a Renderer on this same object. Only the renderer's first material is replaced.
        GetComponent<Renderer>().material = sectorMaterial;
    }
}
