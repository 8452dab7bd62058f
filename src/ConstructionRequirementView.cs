/*
 * Shows one construction cost: the resource icon, an upper-cased title and a "current/required"
 * count, green when enough is held and red otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class ConstructionRequirementView : MonoBehaviour
{
    private static readonly Color EnoughColor = new(.2f, .85f, .28f);
    private static readonly Color MissingColor = new(.95f, .18f, .16f);

    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text label;
    [SerializeField] private TMP_Text amount;

    public void Bind(Sprite sprite, string title, int current, int required)
    {
        icon.sprite = sprite;
        icon.enabled = sprite != null;
        label.text = title.ToUpperInvariant();
        amount.text = $"{current}/{required}";
        // Equal counts count as enough; for example, 5/5 is green and 3/5 is red.
        amount.color = current >= required ? EnoughColor : MissingColor;
    }
}
