/*
 * Interactable that offers two choices through the ChoiceAction menu: the first opens the
 * equipment shop and the second opens the upgrade screen. The upgrade choice stays unavailable
 * until UnlockUpgrades is called. Each Interact records the interactor and wires the choice
 * handlers, which later open the matching UI for that interactor. Disabling the object closes all
 * three UIs for it.
 */
using System.Collections.Generic;
using GamePlay.Interaction;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class Equipment : MonoBehaviour, IInteractable
{
    [SerializeField] private List<ChoiceActionOption> actions = new List<ChoiceActionOption>
    {
        new ChoiceActionOption("Экипировка", true),
        new ChoiceActionOption("Улучшение", true)
    };
    /// <summary>
    /// Kept so the handlers, which the options invoke with no arguments, know whom to open the UI
    /// for.
    /// </summary>
    private GameObject currentInteractor;
    private bool upgradesUnlocked;

    public bool IsInteractable => ChoiceAction.I != null && !ChoiceAction.I.IsOpen;
    public string InteractionPrompt => "Использовать снаряжение";

    void Awake()
    {
        // A lambda is bound rather than a value, so availability is read each time the menu asks
        // and reflects a later UnlockUpgrades.
        if (actions.Count > 1 && actions[1] != null)
            actions[1].Availability = () => upgradesUnlocked;
    }

    public void UnlockUpgrades()
    {
        upgradesUnlocked = true;
    }

    public bool Interact(GameObject interactor)
    {
        if (actions.Count > 0 && actions[0] != null)
        {
            currentInteractor = interactor;
            // Removing the handler before adding it keeps exactly one subscription per option
            // across repeated interactions. Without this, each Interact would add another handler
            // and open the UI once more per selection.
            actions[0].Selected -= OpenShop;
            actions[0].Selected += OpenShop;
        }

        if (actions.Count > 1 && actions[1] != null)
        {
            currentInteractor = interactor;
            actions[1].Selected -= OpenUpgrades;
            actions[1].Selected += OpenUpgrades;
        }

        return IsInteractable && ChoiceAction.I.Open(this, actions, interactor != null ? interactor.transform : null);
    }

    void OpenShop()
    {
        // The isActiveAndEnabled check stops a selection that arrives after this object was
        // disabled from opening the shop.
        if (isActiveAndEnabled && EquipmentShopUI.I != null) EquipmentShopUI.I.Open(this, currentInteractor);
    }

    void OpenUpgrades()
    {
        if (isActiveAndEnabled && EquipmentUpgradeUI.I != null) EquipmentUpgradeUI.I.Open(this, currentInteractor);
    }

    void OnDisable()
    {
        if (ChoiceAction.I != null) ChoiceAction.I.Close(this);
        if (EquipmentShopUI.I != null) EquipmentShopUI.I.Close(this);
        if (EquipmentUpgradeUI.I != null) EquipmentUpgradeUI.I.Close(this);
    }
}
