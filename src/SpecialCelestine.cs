/*
 * Spawns a networked attachment on the server, gives it the user's team and attaches it to the
 * user's body, then ends after 0.3 seconds. behaviour.canExecute is false for that time, and the
 * state does not remove the attachment on exit.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Xenologist
{
    class SpecialCelestine : BaseXenoState
    {
        float duration = 0.3f;

        NetworkedBodyAttachment attachment;

        public override void OnEnter()
        {
            base.OnEnter();

            behaviour.canExecute = false;

            if (NetworkServer.active)
            {
                GameObject attachmentInstance = UnityEngine.Object.Instantiate(Prefabs.celestineSpecialAttachment);

                attachment = attachmentInstance.GetComponent<NetworkedBodyAttachment>();

                // The team is set before AttachToGameObjectAndSpawn, so the attachment is spawned
                // with the user's team already in place.
                attachment.GetComponent<TeamFilter>().teamIndex = teamComponent.teamIndex;

                attachment.AttachToGameObjectAndSpawn(characterBody.gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            behaviour.canExecute = true;

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
