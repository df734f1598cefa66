// Stand-in for the game's entity state machines: plain, just what the plug-in calls.
using System;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        private EntityState currentState;
        private EntityState nextState;

        public EntityState state => currentState;

        internal static EntityStateMachine FindByCustomName(GameObject gameObject, string name)
        {
            return gameObject ? Array.Find(gameObject.GetComponents<EntityStateMachine>(), m => m.customName == name) : null;
        }

        public void SetNextState(EntityState newNextState)
        {
            if (newNextState != null)
            {
                newNextState.outer = this;
            }
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(MainState());

        public void SetState(EntityState newState)
        {
            nextState = null;
            if (newState == null)
            {
                return;
            }
            newState.outer = this;
            EntityState old = currentState;
            currentState = newState;
            old?.OnExit();
            if (currentState == newState)
            {
                newState.OnEnter();
            }
        }

        // True when the state that will run next allows being cut by this priority.
        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState effective = nextState ?? currentState;
            return effective == null || effective.GetMinimumInterruptPriority() <= interruptPriority;
        }

        EntityState MainState() => mainStateType.Instantiate() ?? new Idle();

        private void Start()
        {
            if (currentState == null)
            {
                SetState(initialStateType.Instantiate() ?? MainState());
            }
        }

        private void FixedUpdate()
        {
            if (nextState != null)
            {
                SetState(nextState);
            }
            if (currentState != null)
            {
                currentState.fixedAge += Time.fixedDeltaTime;
                currentState.FixedUpdate();
            }
        }

        private void Update()
        {
            if (currentState != null)
            {
                currentState.age += Time.deltaTime;
                currentState.Update();
            }
        }
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        /// <summary>
        /// The stub only holds this array, while the game's NetworkStateMachine also syncs these
        /// machines' states over the network.
        /// </summary>
        public EntityStateMachine[] stateMachines = Array.Empty<EntityStateMachine>();
    }
}
