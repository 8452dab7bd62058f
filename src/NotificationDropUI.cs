/*
 * One notification row view: it fills the icon, the uppercased title and an "x" count, starts
 * invisible, and leaves fading to its owner through the canvas group alpha.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Визуал всплывающего уведомления о выданном предмете.
/// </summary>
public sealed class NotificationDropUI : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text amount;

    public RectTransform Rect => (RectTransform)transform;

    public void Show(Item item, int count)
    {
        Show(item.Icon, item.Title, count);
    }

    public void Show(Sprite sprite, string name, int count)
    {
        icon.sprite = sprite;
        // The image is turned off when there is no sprite, rather than drawing an empty rect.
        icon.enabled = sprite != null;
        title.text = name.ToUpperInvariant();
        amount.text = $"x{count}";
        // Starts at alpha 0 so the owner's fade-in begins from fully transparent.
        SetAlpha(0f);
        gameObject.SetActive(true);
    }

    public void SetAlpha(float value)
    {
        canvasGroup.alpha = value;
    }
}
