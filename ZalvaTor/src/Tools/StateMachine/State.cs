using UnityEngine;

namespace ZalvaTor.Tools.StateMachine
{
    /// <summary>
    /// One state of a StateMachine; the entity is the behaviour that owns the machine.
    /// </summary>
    public abstract class State
    {
        public virtual void Enter(MonoBehaviour entity)
        {
        }

        public virtual void Update(MonoBehaviour entity)
        {
        }
    }
}
