using UnityEngine;

/// <summary>
/// Hit points of the player or an enemy. At zero the owner is dead.
/// </summary>
public class Health : MonoBehaviour
{
    [SerializeField, Min(1)] private int maxHealth = 3;

    private int current;

    public bool IsDead => current <= 0;

    private void Awake()
    {
        current = maxHealth;
    }

    /// <summary>
    /// Returns false when nothing was taken: no damage, or already dead.
    /// </summary>
    public bool TakeDamage(int amount)
    {
        if (amount <= 0 || IsDead)
            return false;

        current = Mathf.Max(0, current - amount);
        return true;
    }
}
