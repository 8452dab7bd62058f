using TMPro;
using UnityEngine;

/// <summary>
/// Keeps a prompt's source text with its {input:...} tokens and shows it with the icons of the
/// current device, updating when the player switches devices. Sits next to a TMP_Text.
/// </summary>
[DisallowMultipleComponent]
public class InputPromptText : MonoBehaviour
{
    [SerializeField, TextArea] private string sourceText;
    private TMP_Text label;

    public void SetText(string text)
    {
        sourceText = text;
        Refresh();
    }

    private void OnEnable()
    {
        InputIconService.IconsChanged += OnIconsChanged;
        // The device may have changed while the prompt was hidden.
        OnIconsChanged();
    }

    private void OnDisable()
    {
        InputIconService.IconsChanged -= OnIconsChanged;
    }

    /// <summary>
    /// Without a source text the label keeps whatever it was given in the scene.
    /// </summary>
    private void OnIconsChanged()
    {
        if (!string.IsNullOrEmpty(sourceText))
            Refresh();
    }

    private void Refresh()
    {
        if (label == null)
            label = GetComponent<TMP_Text>();

        if (label == null)
            return;

        if (InputIconService.I != null)
            label.spriteAsset = InputIconService.I.CurrentSpriteAsset;

        label.text = InputPromptFormatter.Format(sourceText);
    }
}
