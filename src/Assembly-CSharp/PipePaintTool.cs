/*
 * An interaction mode listed as paint mode that needs only base research. Its per-frame update
 * takes no action and returns false.
 */
using UnityEngine;

public class PipePaintTool : InteractionMode
{

    [SerializeField] public LayerMask pipeLayer; // Assign in Inspector
    [SerializeField] public float interactionRange = 10f;


    public override ResearchId requiredResearch => ResearchId.Base;
    public override string GetUIID()
    {
        return "paint-mode";
    }

    public override string GetEnglishName()
    {
        return "Paint mode";
    }

    public override bool ModeUpdate()
    {
        return false;
    }
}
