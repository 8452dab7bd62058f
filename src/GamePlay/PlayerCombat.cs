/*
 * Finds a living enemy in front of the player and damages it. HasTarget and TryHit both go through
 * FindTarget, so checking and hitting use the same reach. FindTarget puts a circle of attackRadius
 * at the miner's mining distance from the attack origin. It then returns the Health on the
 * collider that OverlapCircle reports, or on that collider's nearest parent with one, and only if
 * that Health is not dead.
 */
using UnityEngine;

namespace GamePlay
{
    public sealed class PlayerCombat : MonoBehaviour
    {
        [SerializeField] private PlayerMiner playerMiner;
        [SerializeField, Min(0.05f)] private float attackRadius = 0.35f;
        [SerializeField] private Transform attackOrigin;
        [SerializeField] private LayerMask enemyMask;

        /// <summary>
        /// Damage follows the pickaxe power, and falls back to 1 when no miner is found.
        /// </summary>
        public int Damage => playerMiner != null ? playerMiner.PickaxePower : 1;

        private void Awake()
        {
            if (playerMiner == null)
                playerMiner = GetComponent<PlayerMiner>();
        }

        public bool HasTarget(Vector2 direction)
        {
            return FindTarget(direction) != null;
        }

        public bool TryHit(Vector2 direction)
        {
            Health target = FindTarget(direction);
            if (target == null)
                return false;

            return target.TakeDamage(Damage);
        }

        private Health FindTarget(Vector2 direction)
        {
            // A zero direction has no facing, so it gives no target.
            if (direction.sqrMagnitude <= Mathf.Epsilon)
                return null;

            direction.Normalize();
            Vector2 origin = attackOrigin != null ? attackOrigin.position : transform.position;
            float distance = playerMiner != null ? playerMiner.MiningDistance : 1f;
            Vector2 attackPoint = origin + direction * distance;
            Collider2D hit = Physics2D.OverlapCircle(attackPoint, attackRadius, enemyMask);
            if (hit == null)
                return null;

            Health health = hit.GetComponentInParent<Health>();
            return health != null && !health.IsDead ? health : null;
        }
    }
}
