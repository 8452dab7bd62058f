/*
 * Drives a slime on every physics step. It stands still when it is dead, when there is no live
 * player with Health, or when the player is beyond detectionRange. Within range but outside
 * attackRange it walks horizontally toward the player; inside attackRange it stops and damages the
 * player's Health at most once per attackCooldown. Only the X velocity is written, so gravity and
 * vertical motion are left to the Rigidbody2D.
 */
using Core.Infrastructure.Foundation;
using UnityEngine;

namespace GamePlay
{
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(Health))]
    public sealed class SlimeEnemy : MonoBehaviour
    {
        [Header("Movement")]
        [SerializeField, Min(0f)] private float moveSpeed = 1.5f;
        [SerializeField, Min(0f)] private float detectionRange = 5f;

        [Header("Attack")]
        [SerializeField, Min(0f)] private float attackRange = 0.8f;
        [SerializeField, Min(1)] private int damage = 1;
        [SerializeField, Min(0.05f)] private float attackCooldown = 1f;

        private Rigidbody2D body;
        private Health health;
        /// <summary>
        /// Starts at 0, so the first attack can land as soon as the player is in reach.
        /// </summary>
        private float nextAttackTime;

        private void Awake()
        {
            body = GetComponent<Rigidbody2D>();
            health = GetComponent<Health>();
        }

        private void FixedUpdate()
        {
            if (health.IsDead)
            {
                body.linearVelocityX = 0f;
                return;
            }

            var player = Singleton<CharacterMain>.I;
            if (player == null || !player.IsAlive || player.Health == null)
            {
                body.linearVelocityX = 0f;
                return;
            }

            var toPlayer = player.transform.position - transform.position;
            // This is full straight-line distance, so a vertical gap also counts against both
            // ranges.
            var distance = toPlayer.magnitude;

            if (distance > detectionRange)
            {
                body.linearVelocityX = 0f;
                return;
            }

            if (distance <= attackRange)
            {
                body.linearVelocityX = 0f;
                TryAttack(player.Health);
                return;
            }

            // Mathf.Sign returns 1 for 0, so a player directly above or below, but out of attack
            // range, makes the slime move right.
            body.linearVelocityX = Mathf.Sign(toPlayer.x) * moveSpeed;
        }

        private void TryAttack(Health playerHealth)
        {
            if (Time.time < nextAttackTime)
            {
                return;
            }

            // The next allowed time is set before the damage is dealt. With a cooldown of 1, hits
            // land at most once per second.
            nextAttackTime = Time.time + attackCooldown;
            playerHealth.TakeDamage(damage);
        }
    }
}
