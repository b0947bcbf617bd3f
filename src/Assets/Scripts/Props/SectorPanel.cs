/*
 * Sets a removable sector panel's child materials from the sector stored in its collectable data,
 * and relabels its primary action.
 */
using UnityEngine;

public abstract class SectorPanel : DeconstructableSingleItemBehavior
{
    public Material[] sectorMaterials;

    protected SectorPanel(PropPrototypeId propPrototypeId) : base(propPrototypeId) { }

    public SectorId _editorOnly_sectorId = SectorId.None;

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        SectorId sectorId = propHandle.p->data.collectable.sector;
        // The sector value, cast to sbyte, indexes sectorMaterials. None, a null array or too few
        // entries leave the materials unchanged; for example, sector value 2 needs at least 3
        // materials.
        if (sectorId != SectorId.None && sectorMaterials != null && sectorMaterials.Length > (sbyte)sectorId)
        {
            Material sectorMaterial = sectorMaterials[(sbyte)sectorId];
            var materialChangers = GetComponentsInChildren<DoorSectorMaterialChanger>();
            foreach (DoorSectorMaterialChanger changer in materialChangers)
            {
                changer.SetMaterial(sectorMaterial);
            }
        }
    }

    public override void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        // Keeps the base enabled state and error message and replaces only the label.
        base.GetPrimaryVerb(out text, out actionEnabled, out errorMessage);
        text = "Remove Panel";
    }
}
