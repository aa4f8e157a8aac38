/*
 * Reads the left mouse button as a single pointer: Began on the press frame, Moved or Stationary
 * while it is held, Ended on release and Void otherwise.
 */
using UnityEngine;

namespace OpenCity.Input.Devices
{
    public class Mouse : InputDevice
    {
        private Vector3 previousMousePosition;

        protected override void UpdatePhase()
        {
            if (UnityEngine.Input.GetMouseButtonDown(0))
            {
                Phase = InputPhase.Began;
            }
            else if (UnityEngine.Input.GetMouseButton(0))
            {
                // Movement is judged against the position saved on the previous frame with input.
                // On the press frame Began is chosen first, so no comparison happens there.
                if (UnityEngine.Input.mousePosition != previousMousePosition)
                {
                    Phase = InputPhase.Moved;
                }
                else
                {
                    Phase = InputPhase.Stationary;
                }
            }
            else if (UnityEngine.Input.GetMouseButtonUp(0))
            {
                Phase = InputPhase.Ended;
            }
            else
            {
                Phase = InputPhase.Void;
            }
        }

        protected override void UpdateInputPosition()
        {
            InputPosition = UnityEngine.Input.mousePosition;
            // Saved only on frames with input, including the Ended frame; it is the reference for
            // Moved versus Stationary on the next frame.
            previousMousePosition = UnityEngine.Input.mousePosition;
        }
    }
}
