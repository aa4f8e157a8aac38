using UnityEngine;

namespace ZalvaTor.Tools.StateMachine
{
    /// <summary>
    /// Holds the current state of its owner; the owner calls Update from its own update.
    /// </summary>
    public class StateMachine
    {
        private readonly MonoBehaviour owner;
        private State currentState;

        public StateMachine(MonoBehaviour owner)
        {
            this.owner = owner;
        }

        public void ChangeState(State state)
        {
            currentState = state;
            state.Enter(owner);
        }

        public void Update()
        {
            if (currentState != null)
            {
                currentState.Update(owner);
            }
        }
    }
}
