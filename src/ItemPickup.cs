/*
 * A world object holding an item stack the player can interact with. Interact moves the stack into
 * the Inventory singleton and destroys the object, or leaves it in place and returns false when
 * that fails.
 */
using UnityEngine;
using GamePlay.Interaction;

public class ItemPickup : MonoBehaviour, IInteractable
{
    [SerializeField] private Item item;
    [SerializeField] private int amount = 1;
    [SerializeField] private Rigidbody2D body;

    public bool IsInteractable => true;

    public string InteractionPrompt
    {
        get
        {
            if (item == null)
            {
                return "Подобрать";
            }

            return "Подобрать " + item.Title;
        }
    }

    /// <summary>
    /// Replaces the stack size used by later Interact calls.
    /// </summary>
    public void Setup(int amount = 1)
    {
        this.amount = amount;
    }

    public void Throw(Vector2 force)
    {
        body.AddForce(force, ForceMode2D.Impulse);
    }

    public bool Interact(GameObject interactor)
    {
        if (item == null)
        {
            return false;
        }

        if (!Inventory.I.TryAdd(item, amount))
        {
            Inventory.I.PlayFullFeedback();
            UpgradeNotifications.I?.ShowInventoryFullHint();
            return false;
        }

        // The object is destroyed only after the inventory has taken the stack.
        Destroy(gameObject);
        return true;
    }
}
