/// <summary>
/// Game scenes. None is -1, and the others carry explicit numbers from 0 to 2.
/// </summary>
public enum GameScene
{
    None = -1,
    Bootstrap = 0,
    MainMenu = 1,
    LevelGame = 2,
}
