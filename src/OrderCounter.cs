using Core.Infrastructure.Foundation;
using UnityEngine;

/// <summary>
/// The counter where customers are served. It stays closed until the player opens it.
/// </summary>
public class OrderCounter : Singleton<OrderCounter>
{
    [SerializeField, Min(0f)] private float jumpOpenDistance = 1.5f;

    public bool IsOpen { get; set; }

    /// <summary>
    /// Jumping next to the closed counter opens it.
    /// </summary>
    public bool TryOpenFromJump(Vector3 playerPosition)
    {
        if (IsOpen || Mathf.Abs(playerPosition.x - transform.position.x) > jumpOpenDistance)
            return false;

        Open();
        return true;
    }

    private void Open()
    {
        IsOpen = true;
        SoundManager.I.PlaySound(SoundID.DoorOpen);
    }
}
