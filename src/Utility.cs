/*
 * The utility skill state. On entry, if the tracker has a drone AI, it points that AI's current
 * enemy at the tracked target's body and fires the drone's primary when a skill locator exists. It
 * then plays a confirm sound.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Xenologist
{
    class Utility : BaseXenoState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (behaviour.tracker.droneAI)
            {
                behaviour.tracker.droneAI.currentEnemy.gameObject = behaviour.trackingTarget.healthComponent.gameObject;
                if (behaviour.tracker.droneAI.bodySkillLocator)
                    behaviour.tracker.droneAI.bodySkillLocator.primary.ExecuteIfReady();
            }
            Util.PlaySound("Play_captain_shift_confirm", gameObject);
        }

        /// <summary>
        /// This state's own FixedUpdate sets no exit. End moves the authority's machine back to its
        /// main state.
        /// </summary>
        public void End()
        {
            if (isAuthority)
                outer.SetNextStateToMain();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.Skill;
        }
    }
}
