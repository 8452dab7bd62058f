/*
 * Tracks whether the left pointer button is pressed on this UI element so other code can poll it;
 * releasing, leaving the element, ResetHold or disabling the component all clear it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public sealed class GrindstoneHoldButton :
    MonoBehaviour,
    IPointerDownHandler,
    IPointerUpHandler,
    IPointerExitHandler
{
    public bool IsHeld { get; private set; }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            IsHeld = true;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // A release of any button clears the hold, even though only the left button sets it.
        IsHeld = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        IsHeld = false;
    }

    public void ResetHold()
    {
        IsHeld = false;
    }

    private void OnDisable()
    {
        IsHeld = false;
    }
}
