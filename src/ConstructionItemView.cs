/*
 * Renders one building slot in a construction list: Bind fills it with the building's icon and
 * click callback, SetSelected swaps the background sprite, and PreparePlaceholder turns it into an
 * empty, unclickable slot.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class ConstructionItemView : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private Image background;
    [SerializeField] private Image icon;
    [SerializeField] private Sprite normalSprite;
    [SerializeField] private Sprite selectedSprite;

    public void Bind(Building building, Action select)
    {
        icon.sprite = building.Icon;
        icon.enabled = building.Icon != null;
        icon.gameObject.SetActive(true);
        button.interactable = true;
        // Clears earlier listeners so a reused view fires only the latest callback.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => select());
    }

    public void SetSelected(bool selected)
    {
        background.sprite = selected ? selectedSprite : normalSprite;
        background.color = Color.white;
    }

    public void PreparePlaceholder()
    {
        button.interactable = false;
        button.onClick.RemoveAllListeners();
        background.sprite = normalSprite;
        background.color = Color.white;
        icon.gameObject.SetActive(false);
    }
}
