// Stand-in for UnityEngine.InputSystem.Gamepad (Unity Input System package): one virtual pad, always
// connected; its buttons hold what StandIn.InputHost set for the current frame, and the rumble it is
// asked for is recorded and reported to the host.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Gamepad
    {
        float _lowFrequency;
        float _highFrequency;

        internal Gamepad()
        {
        }

        /// <summary>
        /// Delegates to the host here, while the Input System's Gamepad.current is null when no
        /// gamepad is connected.
        /// </summary>
        public static Gamepad current => StandIn.InputHost.Gamepad;

        public ButtonControl buttonSouth { get; } = new ButtonControl("buttonSouth");
        public ButtonControl buttonEast { get; } = new ButtonControl("buttonEast");
        public ButtonControl buttonWest { get; } = new ButtonControl("buttonWest");
        public ButtonControl buttonNorth { get; } = new ButtonControl("buttonNorth");
        public ButtonControl leftShoulder { get; } = new ButtonControl("leftShoulder");
        public ButtonControl rightShoulder { get; } = new ButtonControl("rightShoulder");
        /// <summary>
        /// Triggers here are only held or released and read 0 or 1. The Input System's triggers are
        /// analog and also read values in between.
        /// </summary>
        public ButtonControl leftTrigger { get; } = new ButtonControl("leftTrigger");
        public ButtonControl rightTrigger { get; } = new ButtonControl("rightTrigger");
        public ButtonControl startButton { get; } = new ButtonControl("start");
        public ButtonControl selectButton { get; } = new ButtonControl("select");
        public ButtonControl leftStickButton { get; } = new ButtonControl("leftStickPress");
        public ButtonControl rightStickButton { get; } = new ButtonControl("rightStickPress");
        public DpadControl dpad { get; } = new DpadControl("dpad");
        /// <summary>
        /// The stick reads only digital directions here, with diagonals normalized, unlike the
        /// Input System's analog stick.
        /// </summary>
        public StickControl leftStick { get; } = new StickControl("leftStick");
        public StickControl rightStick { get; } = new StickControl("rightStick");

        internal IEnumerable<ButtonControl> Buttons
        {
            get
            {
                yield return buttonSouth;
                yield return buttonEast;
                yield return buttonWest;
                yield return buttonNorth;
                yield return leftShoulder;
                yield return rightShoulder;
                yield return leftTrigger;
                yield return rightTrigger;
                yield return startButton;
                yield return selectButton;
                yield return leftStickButton;
                yield return rightStickButton;
                foreach (ButtonControl b in dpad.Buttons)
                    yield return b;
                foreach (ButtonControl b in leftStick.Buttons)
                    yield return b;
                foreach (ButtonControl b in rightStick.Buttons)
                    yield return b;
            }
        }

        /// <summary>Records the rumble; a change prints "[rumble] low=0.40 high=0.80" or "[rumble] off".</summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            // Only clamps, records and prints, and no motor turns, whereas the Input System's
            // Gamepad sends these speeds to the pad.
            lowFrequency = Mathf.Clamp01(lowFrequency);
            highFrequency = Mathf.Clamp01(highFrequency);
            if (lowFrequency == _lowFrequency && highFrequency == _highFrequency)
                return;
            _lowFrequency = lowFrequency;
            _highFrequency = highFrequency;
            if (lowFrequency == 0f && highFrequency == 0f)
                StandIn.Engine.Print("[rumble] off");
            else
                StandIn.Engine.Print(string.Format(CultureInfo.InvariantCulture, "[rumble] low={0:0.00} high={1:0.00}", lowFrequency, highFrequency));
        }

        /// <summary>Stops the rumble.</summary>
        public void ResetHaptics() => SetMotorSpeeds(0f, 0f);

        /// <summary>Host reset: no rumble, nothing printed.</summary>
        internal void ClearMotors()
        {
            _lowFrequency = 0f;
            _highFrequency = 0f;
        }
    }
}
