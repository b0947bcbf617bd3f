/*
 * Shows a data panel prop's rack and up to three research triggers, driven by the prop's
 * simulation data. Update switches the rack on or off every frame from upgrade slot 0.
 * resetVisualisation fills the first three ResearchNodePlacementTrigger children with research ids
 * from the prop data and hides any slot whose id is None. For each visible trigger it looks up the
 * prerequisite research through Constants.researchDescriptions, and it lets the upgrade add-part
 * show only while slot 0 is not upgraded.
 */
using UnityEngine;
using UnityEngine.UI;

public class DataPanelBehaviour : PropBehaviour
{
    public ResearchId _editorOnly_researchId1;
    public ResearchId _editorOnly_researchId2;
    public ResearchId _editorOnly_researchId3;


    public GameObject dataRack;
    public DataPanelBehaviour() : base(PropPrototypeId.DataPanel)
    {
    }

    public override unsafe void Update()
    {
        base.Update();
        dataRack.SetActive(propHandle.p->getUpgraded(0));
    }
    /// <summary>
    /// Returns the prerequisite of researchId from Constants.researchDescriptions. An id with no
    /// entry gets ResearchId.Base as its enabling research.
    /// </summary>
    static ResearchId LookupEnablingResearch(ResearchId researchId)
    {
        // Are we enableable?
        if (Constants.researchDescriptions.TryGetValue(researchId, out ResearchInfo info) == false)
        {
            return ResearchId.Base;
        }

        return info.requiredResearch;
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        // Inactive children are included so triggers hidden on an earlier reset are found again.
        // Indexes 0 to 2 map to researchId1 to researchId3 in hierarchy order, so the rack needs
        // at least three triggers.
        var researchTriggers = dataRack.GetComponentsInChildren<ResearchNodePlacementTrigger>(true);
        if (propHandle.p->data.dataPanel.researchId1 == ResearchId.None)
        {
            researchTriggers[0].gameObject.SetActive(false);
        }
        else
        {
            researchTriggers[0].gameObject.SetActive(true);
            researchTriggers[0].researchId = propHandle.p->data.dataPanel.researchId1;
            researchTriggers[0].enablingResearch = LookupEnablingResearch(researchTriggers[0].researchId);
        }

        if (propHandle.p->data.dataPanel.researchId2 == ResearchId.None)
        {
            researchTriggers[1].gameObject.SetActive(false);
        }
        else
        {
            researchTriggers[1].gameObject.SetActive(true);
            researchTriggers[1].researchId = propHandle.p->data.dataPanel.researchId2;
            researchTriggers[1].enablingResearch = LookupEnablingResearch(researchTriggers[1].researchId);
        }

        if (propHandle.p->data.dataPanel.researchId3 == ResearchId.None)
        {
            researchTriggers[2].gameObject.SetActive(false);
        }
        else
        {
            researchTriggers[2].gameObject.SetActive(true);
            researchTriggers[2].researchId = propHandle.p->data.dataPanel.researchId3;
            researchTriggers[2].enablingResearch = LookupEnablingResearch(researchTriggers[2].researchId);
        }

        // Once upgrade 0 is installed the add-part is kept hidden, matching the rack that Update
        // then shows.
        GetComponentInChildren<UpgradeAddPart>(true).SetAllowVisibility(!propHandle.p->getUpgraded(0));
    }
}
