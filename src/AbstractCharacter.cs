/*
 * Gives a character movement commands that all go through a CustomerMover, and hands the character
 * to any OrderCounter whose 2D trigger it enters. Each Approach overload and Leave first looks up
 * the mover when the serialized reference is empty, then returns the mover's task. The cancellable
 * overloads pass the token on and return the mover's bool result.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;

/// <summary>
/// RequireComponent makes Unity add a CustomerMover alongside this one, so the GetComponent
/// fallbacks below find it.
/// </summary>
[RequireComponent(typeof(CustomerMover))]
public class AbstractCharacter : MonoBehaviour
{
    [SerializeField]
    private float interactionRange = 3f;

    [SerializeField]
    private LayerMask interactMask;

    [SerializeField]
    private AbstractCutscene currentCutscene;

    [SerializeField]
    private CustomerMover customerMover;
    
    public AbstractCutscene CurrentCutscene => currentCutscene;

    public UniTask Approach(Transform destination)
    {
        if (customerMover == null)
        {
            customerMover = GetComponent<CustomerMover>();
        }

        return customerMover.MoveTo(destination);
    }

    public UniTask Approach(Vector3 destination)
    {
        if (customerMover == null)
        {
            customerMover = GetComponent<CustomerMover>();
        }

        return customerMover.MoveTo(destination);
    }

    public UniTask<bool> Approach(Transform destination, CancellationToken cancellationToken)
    {
        if (customerMover == null)
        {
            customerMover = GetComponent<CustomerMover>();
        }

        return customerMover.MoveTo(destination, cancellationToken);
    }

    public UniTask<bool> Approach(Vector3 destination, CancellationToken cancellationToken)
    {
        if (customerMover == null)
        {
            customerMover = GetComponent<CustomerMover>();
        }

        return customerMover.MoveTo(destination, cancellationToken);
    }

    public UniTask Leave()
    {
        if (customerMover == null)
        {
            customerMover = GetComponent<CustomerMover>();
        }

        return customerMover.ReturnHome();
    }

    /// <summary>
    /// Runs for every trigger contact and calls RegisterCustomer on each entry; objects without an
    /// OrderCounter are ignored.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D other)
    {
        OrderCounter order = other.gameObject.GetComponent<OrderCounter>();
        if (order != null)
        {
            order.RegisterCustomer(this);
        }
    }
}
