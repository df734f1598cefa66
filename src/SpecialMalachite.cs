/*
 * Bursts once on entry. It spawns an explosion effect at the user and collects enemies within 25
 * units. On the server, it attaches a SpecialMalachiteDotBehaviour to each of them and pushes it
 * away from the user. The state then ends after 0.4 seconds.
 */
using EntityStates;
using RoR2;
using RoR2.Orbs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Xenologist
{
    class SpecialMalachite : BaseXenoState
    {
        float duration = 0.4f;
        /// <summary>
        /// Holds each struck health component once, so a body is affected only once per cast.
        /// </summary>
        List<HealthComponent> hitlist = new List<HealthComponent>();

        public override void OnEnter()
        {
            base.OnEnter();

            float radius = 25;

            EffectManager.SpawnEffect(Prefabs.malachiteSpecialExplosion, new EffectData
            {
                origin = characterBody.corePosition,
                rotation = Util.QuaternionSafeLookRotation(transform.forward),
                scale = radius
            }, true);

            Collider[] colliders = Physics.OverlapSphere(characterBody.corePosition, radius, LayerIndex.entityPrecise.mask);
            for (int i = 0; i < colliders.Length; i++)
            {
                HurtBox hurtbox = colliders[i].GetComponent<HurtBox>();
                // Skips the user, dead targets, targets with no body or team, non-enemy teams, and
                // health components already listed, since one body can own several hurt boxes in
                // range.
                if (hurtbox && hurtbox.healthComponent != healthComponent && hurtbox.healthComponent.alive && hurtbox.healthComponent.body && hurtbox.healthComponent.body.teamComponent && TeamMask.GetEnemyTeams(teamComponent.teamIndex).HasTeam(hurtbox.healthComponent.body.teamComponent.teamIndex) && !hitlist.Contains(hurtbox.healthComponent))
                {
                    hitlist.Add(hurtbox.healthComponent);

                    if (NetworkServer.active)
                    {                   
                        // The component's attacker is the user's body. The push runs from the user
                        // to the hurt box, scaled by the configured force.
                        hurtbox.healthComponent.gameObject.AddComponent<SpecialMalachiteDotBehaviour>().attacker = characterBody;
                        hurtbox.healthComponent.TakeDamageForce((hurtbox.transform.position - transform.position).normalized * Configs.specialMalachiteForce.Value, alwaysApply: false, disableAirControlUntilCollision: false);
                    }
                }
            }

            Util.PlaySound("Play_elite_antiHeal_spawn", gameObject);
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
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
