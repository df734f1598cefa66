/*
 * Heals the user's team around them after a one-second windup. OnEnter creates a sphere marker of
 * radius scale and plays a sound, and Update keeps the marker on the user's core. OnExit heals
 * each same-team body in range on the server, spawns the heal explosion and removes the marker.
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
    class SpecialMending : BaseXenoState
    {
        float duration = 1;
        float scale = 25f;
        List<HealthComponent> hitlist = new List<HealthComponent>();

        GameObject areaIndicatorInstance;

        public override void OnEnter()
        {
            base.OnEnter();

            areaIndicatorInstance = UnityEngine.Object.Instantiate(EntityStates.Huntress.ArrowRain.areaIndicatorPrefab);
            areaIndicatorInstance.GetComponentInChildren<MeshRenderer>().material = Prefabs.Load<Material>("RoR2/DLC1/EliteEarth/matAffixEarthSphereIndicator.mat");
            areaIndicatorInstance.transform.localScale = Vector3.one * scale;

            Util.PlaySound("Play_item_proc_TPhealingNova", gameObject);
        }

        public override void Update()
        {
            base.Update();

            if (areaIndicatorInstance)
            {
                areaIndicatorInstance.transform.position = characterBody.corePosition;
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
            // The heal runs in OnExit, so it also happens when the state is interrupted. The
            // sphere is centered on transform.position, not on the core position the marker
            // follows.
            Collider[] colliders = Physics.OverlapSphere(transform.position, scale, LayerIndex.entityPrecise.mask);
            for (int i = 0; i < colliders.Length; i++)
            {
                HurtBox hurtbox = colliders[i].GetComponent<HurtBox>();
                // The team check matches the user's own team and does not exclude the user, so the
                // caster can be healed too.
                if (hurtbox && hurtbox.healthComponent.alive && hurtbox.healthComponent.body && hurtbox.healthComponent.body.teamComponent && hurtbox.healthComponent.body.teamComponent.teamIndex == teamComponent.teamIndex && !hitlist.Contains(hurtbox.healthComponent))
                {
                    hitlist.Add(hurtbox.healthComponent);

                    if (NetworkServer.active)
                    {
                        // The heal is a fraction of full health: a setting of 0.2 on a 500-health
                        // ally restores 100.
                        hurtbox.healthComponent.Heal(hurtbox.healthComponent.fullHealth * Configs.specialMendingHeal.Value, default, true);
                    }
                }
            }

            // This is a plain Instantiate rather than an EffectManager call, so it appears only
            // where this code runs.
            UnityEngine.Object.Instantiate(Prefabs.Load<GameObject>("RoR2/DLC1/EliteEarth/AffixEarthHealExplosion.prefab"), characterBody.corePosition, Quaternion.identity).transform.localScale = Vector3.one * scale;

            Destroy(areaIndicatorInstance);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
