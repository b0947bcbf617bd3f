/// <summary>
/// Data class represents access level requirement in terms of access server research points.
/// </summary>
public class AccessServerLevelConfig {
    public int minEffort;
    public int effortCap;
    public int shortestTime;
    public int longestTime;

    /// <summary>
    /// Values are stored as given; nothing checks that minEffort stays below effortCap or
    /// shortestTime below longestTime.
    /// </summary>
    public AccessServerLevelConfig(int minEffort, int effortCap, int shortestTime, int longestTime) {
        this.minEffort = minEffort;
        this.effortCap = effortCap;
        this.shortestTime = shortestTime;
        this.longestTime = longestTime;
    }
}
