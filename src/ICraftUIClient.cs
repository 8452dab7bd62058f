/*
 * Contract that a crafting window works against. The client supplies the recipes and window texts,
 * says whether a recipe can start, and tries to start it. It is also told when a craft starts and
 * when the window closes.
 */
using System.Collections.Generic;

public interface ICraftUIClient
{
    IReadOnlyList<CraftRecipe> Recipes { get; }
    string WindowTitle { get; }
    string WindowSubtitle { get; }
    string ReadyStatusText { get; }
    string StartButtonText { get; }

    bool CanStart(CraftRecipe recipe);
    bool TryStart(CraftRecipe recipe);
    void OnCraftStarted(CraftRecipe recipe);
    void OnCraftUIClosed();
}
