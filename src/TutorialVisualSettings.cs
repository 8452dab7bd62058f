/*
 * Asset holding the sprite for the tutorial direction arrow, exposed read-only.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TutorialVisualSettings", menuName = "Game/Tutorial Visual Settings")]
public sealed class TutorialVisualSettings : ScriptableObject
{
    [SerializeField]
    private Sprite directionArrow;

    public Sprite DirectionArrow => directionArrow;
}
