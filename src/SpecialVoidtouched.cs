/*
 * A special state lasts 3.5 seconds. On entry it starts a vortex sound loop and a pre-explosion
 * effect. At 3 seconds it detonates once: it stops the loop and spawns an explosion effect of
 * scale 18. On the server it also sets the user's health to a configured value and kills every
 * other entity with a hurt box within 18 units by void death. At 3.5 seconds the authority returns
 * the machine to its main state.
 */
using BepInEx;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Xenologist
{
    class SpecialVoidtouched : BaseXenoState
    {
        readonly float duration = 3.5f;
        /// <summary>
        /// FixedUpdate keeps running between 3 and 3.5 seconds, so this flag keeps the detonation
        /// to one pass.
        /// </summary>
        bool detonated = false;

        /// <summary>
        /// The playing ID from PlaySound lets the loop be stopped on detonation or on exit.
        /// </summary>
        uint loopID;
        public override void OnEnter()
        {
            base.OnEnter();
            loopID = Util.PlaySound("Play_nullifier_death_vortex_loop", gameObject);
            EffectManager.SimpleMuzzleFlash(Prefabs.voidSpecialPreExplosionEffect, gameObject, "Stomach", false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= 3f && !detonated)
            {
                detonated = true;
                AkSoundEngine.StopPlayingID(loopID);
                Util.PlaySound("Stop_nullifier_death_vortex_loop", gameObject);
                // The same value serves as the effect scale and the search radius, so the visual
                // matches the kill area.
                float scale = 18f;
                Vector3 center = characterBody.corePosition;
                EffectManager.SpawnEffect(Prefabs.Load<GameObject>("RoR2/Base/Nullifier/NullifierDeathBombExplosion.prefab"), new EffectData
                {
                    origin = center,
                    scale = scale
                }, false);
                if (NetworkServer.active)
                {
                    // Health is assigned directly rather than through damage. This happens only on
                    // the server, together with the kills.
                    healthComponent.Networkhealth = Configs.specialVoidtouchedHPLeft.Value;
                    SphereSearch search = new SphereSearch();
                    search.origin = transform.position;
                    search.radius = scale;
                    search.mask = LayerIndex.entityPrecise.mask;
                    search.RefreshCandidates();
                    // Filtering to distinct entities makes each body that has several hurt boxes
                    // be killed once.
                    search.FilterCandidatesByDistinctHurtBoxEntities();
                    foreach (HurtBox hurtBox in search.GetHurtBoxes())
                    {
                        if (hurtBox.healthComponent.gameObject != gameObject)
                            hurtBox.healthComponent.Suicide(gameObject, null, (DamageTypeCombo)DamageType.VoidDeath);
                    }
                }
            }
            // This leaves half a second between the detonation and the return to the main state.
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // An interrupted state stops the loop too.
            AkSoundEngine.StopPlayingID(loopID);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
