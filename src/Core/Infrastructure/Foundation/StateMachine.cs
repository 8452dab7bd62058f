/*
 * Holds one enum state and announces changes to it. Set does nothing if the value equals the
 * current state. Otherwise it raises Exited with the old state, switches, raises Entered with the
 * new state, then raises Changed with both.
 */
using System;

namespace Core.Infrastructure.Foundation
{
    public class StateMachine<T> where T : Enum
    {
        public T State { get; private set; }
        public event Action<T, T> Changed;
        public event Action<T> Entered;
        public event Action<T> Exited;

        public StateMachine(T initialState) => State = initialState;

        public bool Is(T state) => State.Equals(state);

        public void Set(T state)
        {
            if (State.Equals(state))
                return;

            var prev = State;

            // Exited handlers still see the old State, while Entered handlers already see the new
            // one.
            Exited?.Invoke(prev);
            State = state;
            Entered?.Invoke(State);

            Changed?.Invoke(prev, State);
        }
    }
}
