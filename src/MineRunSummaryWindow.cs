/*
 * Shows the results of a mine run: the run depth, the best depth, a new-record badge and one row
 * per collected resource, built from a template. The first Show saves the player's input-block
 * state and blocks input. It also registers keyboard navigation with Hide as the back action.
 * Hide, triggered by either button or by a confirm press in Update, closes the window and restores
 * the saved input state. It then moves the whole inventory into storage.
 */
using System.Collections.Generic;
using Core.Foundation;
using Core.Infrastructure.Foundation;
using GamePlay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Окно итогов шахтерского похода.
/// </summary>
public class MineRunSummaryWindow : MonoBehaviour
{
    [SerializeField] private GameObject window;
    [SerializeField] private TMP_Text runDepthValue;
    [SerializeField] private TMP_Text maxDepthValue;
    [SerializeField] private GameObject newRecordBadge;
    [SerializeField] private Transform resourcesRoot;
    [SerializeField] private UIScope resourceTemplate;
    [SerializeField] private GameObject emptyState;
    [SerializeField] private Button closeButton;
    [SerializeField] private Button secondaryCloseButton;
    [SerializeField] private TMP_Text textCloseButton;
    /// <summary>
    /// The input-block state saved when the window opened. It is meaningful only while
    /// inputBlockCaptured is true.
    /// </summary>
    private bool inputWasBlocked;
    private bool inputBlockCaptured;
    /// <summary>
    /// The rows created by the last rebuild, kept so the next Show can destroy them before building
    /// new ones.
    /// </summary>
    private readonly List<GameObject> resourceRows = new();

    public bool IsVisible => window.activeSelf;

    private void Awake()
    {
        // The template stays inactive and serves only as the source for Instantiate. Clones are
        // activated one by one.
        resourceTemplate.gameObject.SetActive(false);

        closeButton.onClick.AddListener(Hide);
        secondaryCloseButton.onClick.AddListener(Hide);
        window.SetActive(false);
    }

    private void OnDestroy()
    {
        closeButton.onClick.RemoveListener(Hide);
        secondaryCloseButton.onClick.RemoveListener(Hide);
        UIKeyboardNavigation.Close(this);
        RestoreInputState();
    }

    private void Update()
    {
        // Hide returns at once when the window is inactive, so confirm presses while closed have
        // no effect.
        if (InputS.WasConfirmPressed())
        {
            Hide();
        }
    }

    public void Show(IReadOnlyDictionary<Item, int> collectedResources, int runDepth, int allTimeMaxDepth, bool isNewRecord)
    {
        // Negative depths are shown as 0. For example, -3 becomes "0 м".
        runDepthValue.text = $"{Mathf.Max(0, runDepth)} м";
        maxDepthValue.text = $"{Mathf.Max(0, allTimeMaxDepth)} м";
        newRecordBadge.SetActive(isNewRecord);
        // The label names the transfer only when there is loot to move.
        textCloseButton.text = collectedResources.Count > 0 ? "ПЕРЕМЕСТИТЬ НА СКЛАД" : "ЗАКРЫТЬ";

        RebuildResources(collectedResources);
        // Capturing only on the first opening keeps a repeat Show from saving this window's own
        // block as the prior state.
        if (!window.activeSelf)
        {
            CaptureAndBlockInput();
        }
        window.SetActive(true);
        UIKeyboardNavigation.Open(this, window, Hide, closeButton);
    }

    public void Hide()
    {
        if (!window.activeSelf)
        {
            return;
        }

        UIKeyboardNavigation.Close(this);
        window.SetActive(false);
        RestoreInputState();
        // The transfer runs on every real close, whichever way it was triggered. An early return
        // above keeps it to once per opening.
        SingletonMono<Inventory>.I.TransferAllTo(SingletonMono<Storage>.I);
    }

    private void RebuildResources(IReadOnlyDictionary<Item, int> collectedResources)
    {
        ClearResources();

        foreach (KeyValuePair<Item, int> pair in collectedResources)
        {
            // Null items and counts of 0 or less get no row.
            if (pair.Key == null || pair.Value <= 0)
            {
                continue;
            }

            UIScope row = Instantiate(resourceTemplate, resourcesRoot);
            row.gameObject.SetActive(true);
            row.Image("Icon").sprite = pair.Key.Icon;
            row.Text("Name").text = pair.Key.Title;
            row.Text("Count").text = $"x{pair.Value}";
            resourceRows.Add(row.gameObject);
        }

        // Depends on the rows actually built. A dictionary holding only zero counts therefore
        // shows the empty state even though the button label was chosen by the count.
        emptyState.SetActive(resourceRows.Count == 0);
    }

    private void ClearResources()
    {
        foreach (GameObject row in resourceRows)
        {
            // Destroy is deferred to the end of the frame, so each row is deactivated first to
            // disappear immediately.
            row.SetActive(false);
            Destroy(row);
        }

        resourceRows.Clear();
    }

    private void CaptureAndBlockInput()
    {
        if (PlayerInputController.I == null)
        {
            return;
        }

        inputWasBlocked = PlayerInputController.I.IsInputBlocked;
        inputBlockCaptured = true;
        CharacterActions.I?.Stop();
        PlayerInputController.I.SetBlockInput(true);
    }

    private void RestoreInputState()
    {
        // If the controller is gone, the captured flag stays set.
        if (!inputBlockCaptured || PlayerInputController.I == null)
        {
            return;
        }

        PlayerInputController.I.SetBlockInput(inputWasBlocked);
        inputBlockCaptured = false;
    }
}
