using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using GamePlay;
using UnityEngine;

/// <summary>
/// The counter where customers are served, one at a time: the next waits until the last has left.
/// A customer walks up and registers in its trigger; its cutscene plays once the player comes to
/// the open counter. The player opens a
/// closed counter by jumping next to it, and hands a finished order in at the open counter.
/// </summary>
public class OrderCounter : Singleton<OrderCounter>
{
    [SerializeField] private Transform servicePoint;
    [SerializeField, Min(0f)] private float reach = 1.5f;

    private AbstractCharacter customer;
    private bool customerRegistered;

    public bool IsOpen { get; set; }

    /// <summary>
    /// Jumping next to the closed counter opens it.
    /// </summary>
    public bool TryOpenFromJump(Vector3 playerPosition)
    {
        if (IsOpen || !IsWithinReach(playerPosition))
            return false;

        OpenForTutorial();
        SoundManager.I.PlaySound(SoundID.DoorOpen);
        return true;
    }

    /// <summary>
    /// Opens the counter without the player's jump, when a script has played the opening.
    /// </summary>
    public void OpenForTutorial()
    {
        IsOpen = true;
    }

    /// <summary>
    /// Walks the customer to the counter, after the one before it has left, and waits until it
    /// registers there. Refused while the counter is closed.
    /// </summary>
    public async UniTask<bool> ReceiveCustomer(AbstractCharacter arriving)
    {
        if (arriving == null || !IsOpen)
            return false;

        await UniTask.WaitUntil(() => customer == null, PlayerLoopTiming.Update, destroyCancellationToken);
        customer = arriving;
        customerRegistered = false;
        if (!await arriving.Approach(servicePoint, destroyCancellationToken))
        {
            customer = null;
            return false;
        }

        await UniTask.WaitUntil(() => customerRegistered, PlayerLoopTiming.Update, destroyCancellationToken);
        return true;
    }

    public void RegisterCustomer(AbstractCharacter arriving)
    {
        if (arriving == customer)
            customerRegistered = true;
    }

    /// <summary>
    /// Frees the counter and walks the customer home.
    /// </summary>
    public async UniTask ReleaseCustomer(AbstractCharacter leaving)
    {
        if (leaving == customer)
        {
            customer = null;
            customerRegistered = false;
        }

        await leaving.Leave();
    }

    /// <summary>
    /// The counter is open and the player stands at it: customers are served.
    /// </summary>
    public bool IsServing => IsOpen && Singleton<CharacterMain>.I != null && IsWithinReach(Singleton<CharacterMain>.I.transform.position);

    private void Update()
    {
        if (!IsServing)
            return;

        AbstractCutscene cutscene = customerRegistered ? customer.CurrentCutscene : null;
        if (cutscene != null && !cutscene.IsPlaying && !cutscene.IsFinished)
            cutscene.Play().Forget();

        ActiveOrder order = OrderSystem.I != null ? OrderSystem.I.CurrentOrder : null;
        if (order != null && order.IsReady)
            OrderSystem.I.CompleteOrder();
    }

    private bool IsWithinReach(Vector3 position)
    {
        return Mathf.Abs(position.x - transform.position.x) <= reach && Mathf.Abs(position.y - transform.position.y) <= reach;
    }
}
