/*
 * Shows one building entry in an equipment shop list. Bind sets the icon, the title and the click
 * action, and Refresh restyles the entry for selection, ownership count and affordability.
 * PreparePlaceholder turns the view into an inert empty slot.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class EquipmentShopItemView : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private Image background;
    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text price;
    [SerializeField] private TMP_Text status;
    [SerializeField] private Sprite normalSprite;
    [SerializeField] private Sprite selectedSprite;

    public void Bind(Building building, Action select)
    {
        icon.sprite = building.Icon;
        icon.enabled = building.Icon != null;
        title.text = building.Name.ToUpperInvariant();
        // Old listeners are removed first, so rebinding a reused view does not stack click
        // handlers.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => select());
    }

    public void Refresh(Building building, bool selected, int ownedAmount, bool canAfford)
    {
        background.sprite = selected ? selectedSprite : normalSprite;
        background.color = Color.white;
        title.color = selected ? new Color(1f, 0.84f, 0.46f) : new Color(0.83f, 0.77f, 0.63f);
        price.text = $"{building.MoneyCost} монет";
        price.color = new Color(0.83f, 0.77f, 0.63f);
        // Unaffordable takes priority; otherwise a positive owned count is shown, else the can-buy
        // text. For example, canAfford true with ownedAmount 2 shows the owned text with 2.
        status.text = canAfford ? ownedAmount > 0 ? $"В СНАРЯЖЕНИИ: {ownedAmount}" : "МОЖНО КУПИТЬ" : "НЕ ХВАТАЕТ РЕСУРСОВ";
        status.color = canAfford ? new Color(0.58f, 0.76f, 0.52f) : new Color(0.72f, 0.48f, 0.36f);
    }

    /// <summary>
    /// Disables the button and hides icon, title, price and status, leaving only the normal
    /// background; Bind and Refresh do not reactivate these children.
    /// </summary>
    public void PreparePlaceholder()
    {
        button.interactable = false;
        background.sprite = normalSprite;
        background.color = Color.white;
        icon.gameObject.SetActive(false);
        title.gameObject.SetActive(false);
        price.gameObject.SetActive(false);
        status.gameObject.SetActive(false);
    }
}
