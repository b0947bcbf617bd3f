/// The button the player used on a ScreenController (see InteractableSCPassthrough).
public enum SCInputButton
{
    Left,
    Right,
    Scroll,
}
