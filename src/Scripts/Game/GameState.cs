/// <summary>
/// What PiperMain was asked to start; PiperGame.Start and init act on it.
/// </summary>
public enum GameState
{
    MainMenu,
    Local,
    LocalLoad,
    Join,
    PlayReplay,
}
