/*
 * Holds the forge's money; setting Money to a different value stores it and raises MoneyChanged,
 * while an equal value raises nothing.
 */
using System;
using Core.Infrastructure.Foundation;
using UnityEngine;

/// <summary>
/// The forge's money.
/// </summary>
public class ForgeManager : Singleton<ForgeManager>
{
    [SerializeField, Min(0)] private int money;

    public event Action MoneyChanged;

    public int Money
    {
        get => money;
        set
        {
            if (money == value)
                return;

            money = value;
            MoneyChanged?.Invoke();
        }
    }
}
