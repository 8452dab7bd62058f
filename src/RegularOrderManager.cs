using System.Collections.Generic;
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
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

    private async UniTaskVoid Serve(AbstractCharacter customer, CustomerOrderRequest offer)
    {
        try
        {
            if (!await OrderCounter.I.ReceiveCustomer(customer))
                return;

            await UniTask.WaitUntil(() => OrderCounter.I.IsServing, PlayerLoopTiming.Update, destroyCancellationToken);
            var answer = new UniTaskCompletionSource<bool>();
            RegularOrderOfferUI.I.Show(
                offer,
                () => OrderSystem.I.TryStartOrder(offer.Order, OrderType.Regular) && answer.TrySetResult(true),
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
