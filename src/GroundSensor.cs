/*
 * Each Refresh call tests an unrotated box of checkSize at the check point, or at this object's
 * position if none is set, against groundMask and stores whether anything overlaps.
 */
using UnityEngine;

public class GroundSensor : MonoBehaviour
{
    [SerializeField]
    private Transform checkPoint;

    [SerializeField]
    private Vector2 checkSize = new(0.6f, 0.1f);

    [SerializeField]
    private LayerMask groundMask;

    public bool IsGrounded { get; private set; }

    public void Refresh()
    {
        var origin = checkPoint != null ? (Vector2)checkPoint.position : (Vector2)transform.position;
        IsGrounded = Physics2D.OverlapBox(origin, checkSize, 0f, groundMask) != null;
    }
}
