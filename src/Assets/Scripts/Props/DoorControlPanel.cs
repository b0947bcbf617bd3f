using UnityEngine;

/// <summary>
/// The control panel beside (or on) a door; its sector-coloured parts carry a DoorSectorMaterialChanger.
/// </summary>
public class DoorControlPanel : MonoBehaviour
{
    public void SetSectorMaterial(Material sectorMaterial)
    {
        // Searches inactive children too, so panel parts that are currently hidden still get the
        // sector material.
        foreach (DoorSectorMaterialChanger changer in GetComponentsInChildren<DoorSectorMaterialChanger>(true))
        {
            changer.SetMaterial(sectorMaterial);
        }
    }
}
