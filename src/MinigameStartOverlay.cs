using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "press to start" cover a minigame panel shows until its first press, built in code so every
/// minigame window gets the same one.
/// </summary>
public static class MinigameStartOverlay
{
    private const string Prompt = "НАЖМИТЕ {input:Jump} ИЛИ {input:Interact}, ЧТОБЫ НАЧАТЬ";

    /// <summary>
    /// Covers the panel with a dimmed backdrop and the prompt, sized like the panel's title; starts
    /// hidden. Returns null without a panel.
    /// </summary>
    public static GameObject Create(RectTransform panel, TMP_Text title)
    {
        if (panel == null)
            return null;

        GameObject overlay = new GameObject("StartOverlay", typeof(RectTransform));
        RectTransform rect = (RectTransform)overlay.transform;
        rect.SetParent(panel, false);
        Stretch(rect);
        overlay.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);

        GameObject label = new GameObject("StartPrompt", typeof(RectTransform));
        label.transform.SetParent(rect, false);
        Stretch((RectTransform)label.transform);
        TMP_Text text = label.AddComponent<TextMeshProUGUI>();
        text.fontSize = title != null ? title.fontSize : text.fontSize;
        label.AddComponent<InputPromptText>().SetText(Prompt);

        overlay.SetActive(false);
        return overlay;
    }

    public static void SetVisible(GameObject overlay, bool visible)
    {
        if (overlay == null)
            return;

        // Drawn over the rest of the panel.
        overlay.transform.SetAsLastSibling();
        overlay.SetActive(visible);
    }

    private static void Stretch(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }
}
