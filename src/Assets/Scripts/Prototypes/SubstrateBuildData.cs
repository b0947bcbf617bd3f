/// <summary>
/// Holds four integers set by the constructor: a minimum effort, an effort cap, and a shortest and
/// a longest time.
/// </summary>
public class SubstrateBuildData {
    public int minEffort;
    public int effortCap;
    public int shortestTime;
    public int longestTime;

    public SubstrateBuildData(int minEffort, int effortCap, int shortestTime, int longestTime) {
        this.minEffort = minEffort;
        this.effortCap = effortCap;
        this.shortestTime = shortestTime;
        this.longestTime = longestTime;
    }
}
