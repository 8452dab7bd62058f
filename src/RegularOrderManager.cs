using System.Collections.Generic;
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using GamePlay;
using UnityEngine;

/// <summary>
/// Regular customers: once an order is unlocked, a customer comes to the counter from time to time
/// with its offer. Rejecting sends the customer away; accepting runs the order until it is handed
/// in, then the customer goes home.
/// </summary>
public class RegularOrderManager : Singleton<RegularOrderManager>
{
    [SerializeField] private List<AbstractCharacter> customers = new List<AbstractCharacter>();
    [SerializeField, Min(0f)] private float spawnInterval = 30f;

    private readonly List<CraftOrder> unlocked = new List<CraftOrder>();
    private CustomerOrderRequest request;
    private float nextSpawnTime;

    public void Unlock(CraftOrder order)
    {
        if (order == null || unlocked.Contains(order))
            return;

        unlocked.Add(order);
        nextSpawnTime = Mathf.Max(nextSpawnTime, Time.time + spawnInterval);
    }

    /// <summary>
    /// True while a customer is on the way with this order or the order is being made.
    /// </summary>
    public bool HasActiveOrder(CraftOrder order)
    {
        return (request != null && request.Order == order) ||
               (OrderSystem.I != null && OrderSystem.I.CurrentOrder != null && OrderSystem.I.CurrentOrder.Order == order);
    }

    /// <summary>
    /// Sends a customer with the order now, unless another offer or order is under way.
    /// </summary>
    public bool TrySpawnOrderNow(CraftOrder order)
    {
        AbstractCharacter customer = customers.Find(candidate => candidate != null);
        if (order == null || customer == null || request != null ||
            OrderSystem.I == null || OrderSystem.I.CurrentOrder != null)
            return false;

        request = new CustomerOrderRequest(order);
        Serve(customer, request).Forget();
        return true;
    }

    private void Update()
    {
        if (unlocked.Count == 0 || Time.time < nextSpawnTime)
            return;

        nextSpawnTime = Time.time + spawnInterval;
        TrySpawnOrderNow(unlocked[Random.Range(0, unlocked.Count)]);
    }

    /// <summary>
    /// A customer whose order starts from a piece rather than a material from the mine (a blade to
    /// sharpen) brings it: it goes into storage when the offer is accepted, and the offer is refused
    /// while storage has no room for it.
    /// </summary>
    private static bool TryAccept(CraftOrder order)
    {
        IReadOnlyList<CraftRecipe> steps = order.Production != null ? order.Production.Steps : null;
        RecipeIngredient brought = null;
        if (steps != null && steps.Count > 0 && steps[0] != null)
        {
            foreach (RecipeIngredient ingredient in steps[0].Ingredients)
            {
                if (ingredient.Item != null && ingredient.Item.Type == ItemType.Parts)
                {
                    brought = ingredient;
                    break;
                }
            }
        }

        if (brought != null && (Storage.I == null || !Storage.I.TryAdd(brought.Item, brought.Amount)))
            return false;

        if (OrderSystem.I.TryStartOrder(order, OrderType.Regular))
            return true;

        // Only the piece this customer handed over is taken back.
        if (brought != null)
            Storage.I.TryRemove(brought.Item, brought.Amount);
        return false;
    }

    private async UniTaskVoid Serve(AbstractCharacter customer, CustomerOrderRequest offer)
    {
        try
        {
            if (!await OrderCounter.I.ReceiveCustomer(customer))
                return;

            // The offer never opens over a story dialogue or cutscene that blocks the player.
            await UniTask.WaitUntil(() => OrderCounter.I.IsServing && !PlayerInputController.I.IsInputBlocked,
                                    PlayerLoopTiming.Update, destroyCancellationToken);
            var answer = new UniTaskCompletionSource<bool>();
            RegularOrderOfferUI.I.Show(
                offer,
                () => TryAccept(offer.Order) && answer.TrySetResult(true),
                () => answer.TrySetResult(false),
                () => answer.TrySetResult(false));

            if (await answer.Task)
                await OrderSystem.I.WaitForComplete();

            // The next customer comes only after this one is back home.
            await OrderCounter.I.ReleaseCustomer(customer);
        }
        finally
        {
            request = null;
            nextSpawnTime = Time.time + spawnInterval;
        }
    }
}
