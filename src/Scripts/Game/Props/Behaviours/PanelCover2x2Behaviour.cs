/// <summary>
/// Sector panel bound to the 2x2 panel cover prototype, adding nothing.
/// </summary>
public class PanelCover2x2Behaviour : SectorPanel {
    public PanelCover2x2Behaviour() : base(PropPrototypeId.PanelCover2x2) {
    }
}
