using Core.Foundation;
using Core.Infrastructure.Foundation;
using GamePlay;
using UnityEngine;

/// <summary>
/// Which area the player is in: the forge on the surface or the mine below it. The player is in
/// the mine while below the mine entrance.
/// </summary>
public class GameModeController : SingletonMono<GameModeController>
{
    [SerializeField] private Transform mineEntrance;

    public StateMachine<AreaMode> Area { get; } = new StateMachine<AreaMode>(AreaMode.Surface);

    private void Update()
    {
        CharacterMain player = Singleton<CharacterMain>.I;
        if (player == null || mineEntrance == null)
            return;

        Area.Set(player.transform.position.y < mineEntrance.position.y ? AreaMode.Mine : AreaMode.Surface);
    }

    /// <summary>
    /// Carries the player from the mine to the rescue point on the surface; refused outside the
    /// mine.
    /// </summary>
    public bool RescueFromMine(Transform rescuePoint)
    {
        CharacterMain player = Singleton<CharacterMain>.I;
        if (!Area.Is(AreaMode.Mine) || player == null || rescuePoint == null)
            return false;

        CharacterActions.I.Stop();
        player.transform.position = rescuePoint.position;
        Area.Set(AreaMode.Surface);
        return true;
    }
}
