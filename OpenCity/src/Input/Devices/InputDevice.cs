/*
 * Base for input sources that each frame turn raw input into an InputPhase and a screen position.
 * Update sets Phase first and asks for a position only while Phase is not Void, so InputPosition
 * keeps its last value when there is no input.
 */
using UnityEngine;

namespace OpenCity.Input.Devices
{
    public abstract class InputDevice
    {
        public InputPhase Phase { get; protected set; }

        public bool HasInput
        {
            get { return Phase != InputPhase.Void; }
        }

        public Vector2 InputPosition { get; protected set; }

        public void Update()
        {
            UpdatePhase();
            if (HasInput)
            {
                UpdateInputPosition();
            }
        }

        protected abstract void UpdatePhase();
        protected abstract void UpdateInputPosition();
    }
}
