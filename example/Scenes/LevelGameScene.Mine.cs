/*
 * Places one slime enemy at a fixed start point, with a sprite, a physics body, a collider, a
 * health value of 2 and its enemy behaviour.
 */
using GamePlay;
using UnityEngine;
using static Example.Build;

namespace Example
{
    public static partial class LevelGameScene
    {
        public static readonly Vector3 SlimeStart = new Vector3(-5.5f, -9.75f, 0f);

        /// <summary>What lives in the mine: a slime in the first chamber.</summary>
        static void BuildMine()
        {
            GameObject slime = Go("Slime", null, SlimeStart);
            slime.layer = Enemy;
            Add<SpriteRenderer>(slime).sprite = Resources.Load<Sprite>("Sprites/Slime");
            // Gravity scale 3 makes it fall three times as fast as the default scale.
            Add<Rigidbody2D>(slime).gravityScale = 3f;
            Add<BoxCollider2D>(slime).size = new Vector2(0.6f, 0.5f);
            Set(Add<Health>(slime), "maxHealth", 2);
            Add<SlimeEnemy>(slime);
        }
    }
}
