/*
 * A single modal panel shows a craft order and lets the player accept it, in two modes. Customer
 * offers come through Show with a request and accept, reject and dismiss callbacks. Story orders
 * come through ShowStoryOrder, can't be refused, and return a task that completes when the player
 * accepts. ShowOffer stores the callbacks, fills the panel and blocks player input. Accept, Reject
 * and Dismiss each run Hide, which clears the callbacks and restores the input state, before
 * invoking their own callback.
 */
using System;
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using GamePlay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class RegularOrderOfferUI : Singleton<RegularOrderOfferUI>
{
    [Header("Root")]
    [SerializeField] private GameObject window;

    [Header("Order")]
    [SerializeField] private TMP_Text title;
    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text amount;
    [SerializeField] private TMP_Text reward;

    [Header("Actions")]
    [SerializeField] private Button acceptButton;
    [SerializeField] private Button rejectButton;

    /// <summary>
    /// This is non-null only for a customer offer; Reject, Dismiss and CloseFor use it to tell a
    /// customer offer from a story one.
    /// </summary>
    private CustomerOrderRequest _request;
    private Func<bool> _accept;
    private Action _accepted;
    private Action _reject;
    private Action _dismiss;
    /// <summary>
    /// Holds the input block state saved by CaptureAndBlockInput. _inputBlockCaptured stops a
    /// second capture from overwriting the state from before the first panel opened.
    /// </summary>
    private bool _inputWasBlocked;
    private bool _inputBlockCaptured;
    private int _openedFrame;

    public bool IsVisible => window != null && window.activeSelf;

    private void LateUpdate()
    {
        // A controller may consume E in the same frame that Customer.Arrived
        // opens this panel. Ignore that exact stale edge only.
        if (!IsVisible || Time.frameCount == _openedFrame)
            return;

        if (InputS.ConsumeConfirmPressed())
            Accept();
    }

    protected override void Awake()
    {
        base.Awake();
        acceptButton.onClick.AddListener(Accept);
        rejectButton.onClick.AddListener(Reject);
        window.SetActive(false);
    }

    protected override void OnDestroy()
    {
        if (acceptButton != null) acceptButton.onClick.RemoveListener(Accept);
        if (rejectButton != null) rejectButton.onClick.RemoveListener(Reject);
        UIKeyboardNavigation.Close(this);
        RestoreInputState();
        base.OnDestroy();
    }

    public void Show(CustomerOrderRequest request, Func<bool> accept, Action reject, Action dismiss)
    {
        if (request == null || request.Order == null) return;

        // A customer offer passes no accepted callback, so any effect of accepting lives in the
        // accept function, and a false result from it keeps the panel open.
        Show(request.Order,
            request,
            accept,
            null,
            reject,
            dismiss,
            true);
    }

    public UniTask ShowStoryOrder(CraftOrder order)
    {
        if (order == null)
            return UniTask.CompletedTask;

        // The task completes only through the accepted callback, that is, when the player accepts;
        // a story offer has no reject or dismiss path.
        var accepted = new UniTaskCompletionSource();
        Show(order,
            null,
            () => true,
            () => accepted.TrySetResult(),
            null,
            null,
            false);
        return accepted.Task;
    }

    private void Show(CraftOrder order,
                      CustomerOrderRequest request,
                      Func<bool> accept,
                      Action accepted,
                      Action reject,
                      Action dismiss,
                      bool canReject)
    {
        ShowOffer(order.Title,
                  order.Result != null ? order.Result.Icon : null,
                  $"x{order.Amount}",
                  $"{order.MoneyReward}",
                  request,
                  accept,
                  accepted,
                  reject,
                  dismiss,
                  canReject);
    }

    public void CloseFor(CustomerOrderRequest request)
    {
        // The comparison is by reference, so a call for an older customer leaves the current offer
        // open.
        if (!ReferenceEquals(_request, request)) return;
        Dismiss();
    }

    private void Accept()
    {
        if (_accept == null) return;
        // A false result leaves the panel open with its callbacks in place.
        if (!_accept()) return;

        // The callback is copied first because Hide clears _accepted.
        var action = _accepted;
        // Hide before storyteller callbacks: if this order opens a linked
        // modal/transition it must not leave the offer panel behind.
        Hide();
        action?.Invoke();
    }

    private void Reject()
    {
        // Story offers have no request, so they can't be rejected or dismissed.
        if (_request == null) return;

        var action = _reject;
        Hide();
        action?.Invoke();
    }

    private void Dismiss()
    {
        if (_request == null) return;

        var action = _dismiss;
        Hide();
        action?.Invoke();
    }

    private void Hide()
    {
        UIKeyboardNavigation.Close(this);
        if (window != null) window.SetActive(false);
        _request = null;
        _accept = null;
        _accepted = null;
        _reject = null;
        _dismiss = null;
        RestoreInputState();
    }

    private static void IgnoreDismiss()
    {
    }

    private void CaptureAndBlockInput()
    {
        if (_inputBlockCaptured || PlayerInputController.I == null) return;
        _inputWasBlocked = PlayerInputController.I.IsInputBlocked;
        _inputBlockCaptured = true;
        CharacterActions.I?.Stop();
        PlayerInputController.I.SetBlockInput(true, true);
    }

    private void RestoreInputState()
    {
        // Restores only after a capture, putting back the block state from before the panel opened
        // rather than simply unblocking.
        if (!_inputBlockCaptured) return;
        if (PlayerInputController.I != null)
            PlayerInputController.I.SetBlockInput(_inputWasBlocked, true);
        _inputBlockCaptured = false;
    }

    private void ShowOffer(string orderTitle,
                           Sprite orderIcon,
                           string orderDetails,
                           string rewardDetails,
                           CustomerOrderRequest request,
                           Func<bool> accept,
                           Action accepted,
                           Action reject,
                           Action dismiss,
                           bool canReject)
    {
        // Opening over a visible offer closes it first. A customer offer gets its dismiss
        // callback, while a story offer, which can't be refused, is accepted, so its story goes on.
        if (IsVisible)
        {
            if (_request != null) Dismiss();
            else Accept();
        }

        _request = request;
        _accept = accept;
        _accepted = accepted;
        _reject = reject;
        _dismiss = dismiss;

        title.text = orderTitle;
        amount.text = orderDetails;
        reward.text = rewardDetails;
        icon.sprite = orderIcon;
        icon.enabled = icon.sprite != null;
        icon.preserveAspect = true;
        // Story offers hide the reject button and stretch accept to full width; customer offers
        // limit accept's right anchor to the middle.
        rejectButton.interactable = canReject;
        rejectButton.gameObject.SetActive(canReject);
        acceptButton.gameObject.SetActive(true);
        acceptButton.transform.GetComponent<RectTransform>().anchorMax =
            new Vector2(canReject ? 0.5f : 1f, 1f);
        CaptureAndBlockInput();
        // LateUpdate reads this and ignores confirm input from this same frame.
        _openedFrame = Time.frameCount;
        window.SetActive(true);
        // The callback passed here rejects a customer offer and does nothing for a story offer,
        // which can't be refused.
        UIKeyboardNavigation.Open(this,
                                  window,
                                  () => { if (canReject) Reject(); else IgnoreDismiss(); },
                                  acceptButton,
                                  true);
    }
}
