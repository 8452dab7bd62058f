/*
 * Shows a controls panel whose back button and keyboard cancel both run the callback passed to
 * Show; Hide and OnDestroy remove its keyboard navigation scope.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class ControlsMenu : MonoBehaviour
{
    [SerializeField] private Button backButton;

    /// <summary>
    /// Set by Show and cleared by Hide, so a back press after hiding does nothing.
    /// </summary>
    private Action backRequested;

    private void Awake()
    {
        backButton.onClick.AddListener(Back);
    }

    private void OnDestroy()
    {
        UIKeyboardNavigation.Close(this);
        backButton.onClick.RemoveListener(Back);
    }

    public void Show(Action onBack)
    {
        backRequested = onBack;
        gameObject.SetActive(true);
        UIKeyboardNavigation.Open(this, gameObject, Back, backButton, true);
    }

    public void Hide()
    {
        UIKeyboardNavigation.Close(this);
        backRequested = null;
        gameObject.SetActive(false);
    }

    private void Back()
    {
        backRequested?.Invoke();
    }
}
