// Stand-in for UnityEngine.EventSystems.EventSystem with the Input System's UI input module (Unity UI
// package): keeps the selected object; arrow keys, the d-pad and the left stick move the selection,
// Enter, numpad Enter and the gamepad's south button submit it; a pointer click the host queues lands
// on the button of that name.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        /// <summary>The input module's defaults: a held move repeats after 0.5 s, then every 0.1 s.</summary>
        const float MoveRepeatDelay = 0.5f;
        const float MoveRepeatRate = 0.1f;

        static readonly List<EventSystem> s_Enabled = new List<EventSystem>();

        [NonSerialized] GameObject _selected;
        [NonSerialized] Vector2 _lastMove;
        [NonSerialized] int _moveCount;
        [NonSerialized] float _nextMoveTime;

        /// <summary>The enabled, live EventSystem (the first enabled one if there are several).</summary>
        public static EventSystem current => s_Enabled.Count > 0 ? s_Enabled[0] : null;

        /// <summary>The name of the button the host's pointer clicks in the next frame.</summary>
        static string s_PendingClick;

        public GameObject currentSelectedGameObject => _selected;

        /// <summary>Queues a pointer click for the next frame on the active, interactable button of that name.</summary>
        public static void Click(string buttonName) => s_PendingClick = buttonName;

        public void SetSelectedGameObject(GameObject selected) => _selected = selected;

        void OnEnable() => s_Enabled.Add(this);

        void OnDisable() => s_Enabled.Remove(this);

        void Update()
        {
            if (current != this)
                return;
            ProcessMove();
            if (s_PendingClick != null)
            {
                // A click on a button does what Submit does: it fires onClick.
                Selectable clicked = Selectable.FindClickable(s_PendingClick);
                s_PendingClick = null;
                if (clicked != null)
                    StandIn.Engine.Guard(clicked.OnSubmit);
            }
            if (SubmitPressed())
            {
                Selectable selectable = SelectedSelectable();
                if (selectable != null)
                    StandIn.Engine.Guard(selectable.OnSubmit);
            }
        }

        /// <summary>The selected object's enabled Selectable, if the selection is live.</summary>
        Selectable SelectedSelectable()
        {
            if (_selected == null || !_selected.activeInHierarchy)
                return null;
            Selectable selectable = _selected.GetComponent<Selectable>();
            return selectable != null && selectable.isActiveAndEnabled ? selectable : null;
        }

        static bool SubmitPressed()
        {
            Keyboard keyboard = Keyboard.current;
            return keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame
                || Gamepad.current.buttonSouth.wasPressedThisFrame;
        }

        /// <summary>Moves on a new direction at once, and again while it is held (delay, then rate).</summary>
        void ProcessMove()
        {
            Vector2 direction = MoveDirection();
            if (direction == Vector2.zero)
            {
                _lastMove = Vector2.zero;
                _moveCount = 0;
                return;
            }
            float now = Time.unscaledTime;
            if (direction != _lastMove)
                _moveCount = 0;
            else if (now < _nextMoveTime)
                return;
            _lastMove = direction;
            _moveCount++;
            _nextMoveTime = now + (_moveCount == 1 ? MoveRepeatDelay : MoveRepeatRate);
            Selectable selectable = SelectedSelectable();
            if (selectable != null)
                StandIn.Engine.Guard(() => selectable.OnMove(direction));
        }

        /// <summary>The held navigation as one of the four unit directions (the stronger axis wins), or zero.</summary>
        static Vector2 MoveDirection()
        {
            Keyboard keyboard = Keyboard.current;
            Gamepad gamepad = Gamepad.current;
            var arrows = new Vector2(
                keyboard.rightArrowKey.ReadValue() - keyboard.leftArrowKey.ReadValue(),
                keyboard.upArrowKey.ReadValue() - keyboard.downArrowKey.ReadValue());
            Vector2 move = arrows + gamepad.dpad.ReadValue() + gamepad.leftStick.ReadValue();
            if (move.sqrMagnitude < 0.01f)
                return Vector2.zero;
            if (Mathf.Abs(move.x) > Mathf.Abs(move.y))
                return new Vector2(Mathf.Sign(move.x), 0f);
            return new Vector2(0f, Mathf.Sign(move.y));
        }
    }
}
