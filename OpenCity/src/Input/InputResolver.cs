/*
 * Wraps an input device and turns its per-frame positions into a movement delta, both in pixels
 * and as a fraction of the screen. Update should run once per frame: it updates the device, then
 * compares the new position with the one kept from the previous frame that had input.
 */
using OpenCity.Input.Devices;
using UnityEngine;

namespace OpenCity.Input
{
    public class InputResolver
    {
        private Vector2 pixelMovement;
        /// <summary>
        /// Null between gestures, so the first frame of new input gives zero movement instead of a
        /// jump from the old position.
        /// </summary>
        private Vector2? previousInputPosition;

        public Vector2 Deadzone = new Vector2(0.01f, 0.01f);

        public InputResolver()
        {
            IsTouchDevice = true;

            if (IsTouchDevice)
            {
                InputDevice = new TouchScreen();
            }
            else
            {
                InputDevice = new Mouse();
            }
        }

        public bool IsTouchDevice { get; private set; }
        public InputDevice InputDevice { get; set; }

        public Vector2 PixelMovement
        {
            get { return pixelMovement; }
            // Setting always refreshes ViewportMovement as well.
            set { SetMovement(value); }
        }

        public Vector2 ViewportMovement { get; private set; }
        public InputPhase Phase { get { return InputDevice.Phase; } }
        public Vector2 InputPosition { get { return InputDevice.InputPosition; } }

        public void Update()
        {
            InputDevice.Update();
            UpdateMovement();
        }

        private void UpdateMovement()
        {
            if (!InputDevice.HasInput)
            {
                if (previousInputPosition != null)
                {
                    previousInputPosition = null;
                }
                PixelMovement = Vector2.zero;
                return;
            }

            if (previousInputPosition != null)
            {
                PixelMovement = InputPosition - previousInputPosition.Value;
            }
            previousInputPosition = InputPosition;
        }

        private void SetMovement(Vector2 movement)
        {
            pixelMovement = movement;
            // Example: 50 pixels to the right on a screen 1000 pixels wide gives an x of 0.05.
            ViewportMovement = new Vector2(movement.x / Screen.width, movement.y / Screen.height);
        }
    }
}
