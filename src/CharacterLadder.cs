/*
 * Lets a 2D body climb ladder tiles on a tilemap. Each frame it checks the tile under the
 * transform's position. Off a ladder it restores the gravity scale captured in Awake; on one, once
 * climbing, it zeroes gravity and drives vertical velocity from input.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class CharacterLadder : MonoBehaviour
{
    [SerializeField] private Rigidbody2D body;
    [SerializeField] private Tilemap tilemap;
    [SerializeField] private TileBase ladderTile;
    [SerializeField] private float climbSpeed = 3f;
    private float defaultGravity;

    public bool IsClimbing { get; private set; }

    void Awake()
    {
        defaultGravity = body.gravityScale;
    }

    void Update()
    {
        float vertical = InputS.GetVerticalMovementRaw();

        if (!IsOnLadder())
        {
            StopClimbing();
            return;
        }

        // Climbing begins only on nonzero vertical input. Once it has begun, zero input sets
        // vertical velocity to 0, which holds the body in place on the ladder.
        if (!IsClimbing && vertical != 0)
        {
            IsClimbing = true;
        }

        if (IsClimbing)
        {
            body.gravityScale = 0f;

            Vector2 velocity = body.linearVelocity;
            velocity.y = vertical * climbSpeed;
            body.linearVelocity = velocity;
        }
    }

    private bool IsOnLadder()
    {
        Vector3Int cell = tilemap.WorldToCell(transform.position);
        return tilemap.GetTile(cell) == ladderTile;
    }

    private void StopClimbing()
    {
        if (!IsClimbing) return;

        IsClimbing = false;
        body.gravityScale = defaultGravity;
    }
}
