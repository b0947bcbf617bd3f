/*
 * Describes a research: its text, the research it requires (Base by default), five input fluid
 * slots, unlocked props and access levels.
 */
using System.Collections.Generic;

public class ResearchInfo {

    public string name;
    public string description;
    public ResearchId requiredResearch = ResearchId.Base;

    public FluidPrototypeId[] inputFluids = new FluidPrototypeId[5];
    public List<PropPrototypeId> unlockedProps = new List<PropPrototypeId>();
    public List<string> accessLevels = new List<string>();
}
