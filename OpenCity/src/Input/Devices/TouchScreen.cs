/*
 * Follows one finger across frames and reports it as the device's phase and position. UpdatePhase
 * first refreshes which finger is tracked and its current Touch, then maps Unity's TouchPhase to
 * InputPhase. When no tracked touch is found, the phase becomes Void and tracking resets so that a
 * new finger can be picked up.
 */
using System;
using UnityEngine;

namespace OpenCity.Input.Devices
{
    public class TouchScreen : InputDevice
    {
        /// <summary>
        /// -1 means no finger is tracked.
        /// </summary>
        private int fingerID = -1;

        public Touch? Touch { get; private set; }

        protected override void UpdatePhase()
        {
            UpdateTouch();
            if (Touch != null)
            {
                switch (Touch.Value.phase)
                {
                    case TouchPhase.Began:
                        Phase = InputPhase.Began;
                        break;
                    case TouchPhase.Stationary:
                        Phase = InputPhase.Stationary;
                        break;
                    case TouchPhase.Moved:
                        Phase = InputPhase.Moved;
                        break;
                    case TouchPhase.Ended:
                        Phase = InputPhase.Ended;
                        break;
                }
            }
            else
            {
                Phase = InputPhase.Void;
                fingerID = -1;
            }
        }

        private void UpdateTouch()
        {
            // A new finger is taken only when none is tracked, so extra fingers do not take over.
            // Example: tracked finger 3 lifts while finger 5 stays down; the lookup finds nothing,
            // UpdatePhase sets Void and resets to -1, and on the next frame the touch at index 0,
            // finger 5, is picked up.
            if (UnityEngine.Input.touchCount > 0 && fingerID == -1)
            {
                Touch touch = UnityEngine.Input.GetTouch(0);
                fingerID = touch.fingerId;
            }
            else if (UnityEngine.Input.touchCount == 0)
            {
                fingerID = -1;
            }

            Touch = GetTouchByFingerID(fingerID);
        }

        private Touch? GetTouchByFingerID(int fingerID)
        {
            if (fingerID == -1)
            {
                return null;
            }

            for (int fingerCount = UnityEngine.Input.touchCount, i = 0; i < fingerCount; i++)
            {
                Touch touch = UnityEngine.Input.GetTouch(i);

                if (touch.fingerId != this.fingerID)
                {
                    continue;
                }

                return touch;
            }

            return null;
        }

        protected override void UpdateInputPosition()
        {
            // Update calls this only when Phase is not Void, and Phase is Void whenever Touch is
            // null, so Value is present here.
            InputPosition = Touch.Value.position;
        }
    }
}
