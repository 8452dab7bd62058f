using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Replaces {input:Action} tokens with the icon of the control bound to that action on the
/// player's current device. The bindings are those of InputS.
/// </summary>
public static class InputPromptFormatter
{
    private static readonly Regex Token = new Regex(@"\{input:(\w+)\}");

    /// <summary>
    /// Sprite names per action, indexed by InputDeviceFamily: keyboard, Xbox, PlayStation,
    /// generic gamepad. Each family has its own sprite asset, so names only differ within one.
    /// </summary>
    private static readonly Dictionary<string, string[]> Glyphs = new Dictionary<string, string[]>
    {
        { "Confirm", new[] { "Enter", "A", "Cross", "South" } },
        // The other button of the minigames' primary action, shown beside Confirm.
        { "Confirm_Info", new[] { "E", "Y", "Triangle", "North" } },
        { "Interact", new[] { "E", "Y", "Triangle", "North" } },
        { "Jump", new[] { "Space", "A", "Cross", "South" } },
        { "NavigateLeft", new[] { "A", "DpadLeft", "DpadLeft", "DpadLeft" } },
        { "NavigateRight", new[] { "D", "DpadRight", "DpadRight", "DpadRight" } }
    };

    /// <summary>
    /// Unknown actions are left as they are.
    /// </summary>
    public static string Format(string text)
    {
        if (string.IsNullOrEmpty(text) || !text.Contains("{input:"))
            return text;

        InputDeviceFamily family = InputIconService.I != null
            ? InputIconService.I.Family
            : InputDeviceFamily.KeyboardMouse;

        return Token.Replace(text, match =>
            Glyphs.TryGetValue(match.Groups[1].Value, out string[] names)
                ? $"<sprite name=\"{names[(int)family]}\">"
                : match.Value);
    }
}
