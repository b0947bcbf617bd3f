/// <summary> One maze cell of LevelGeneratorSystem: whether it was visited and which walls are open. </summary>
public struct Cell
{
    public bool visited;
    public bool openRight;
    public bool openBottom;
}

public enum Direction
{
    Up,
    Down,
    Left,
    Right,
}
