/*
 * Performs a short, invincible lunge that strikes nearby enemies. For the first startupTime
 * seconds the user hangs in the air with zero velocity. After that, the state marks the user as
 * sprinting, plays the start effects once, damages each enemy within reach once, and drives root
 * motion along the aim. OnEnter requests an aura camera, sets aim mode and, on the server, grants
 * a hidden invincibility buff for the full duration. OnExit releases the camera request and sets
 * behaviour.canExecute back to true.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using static RoR2.CameraTargetParams;

namespace Xenologist
{
    class SpecialOverloading : BaseXenoState
    {
        float startupTime = 0.15f;
        float duration;

        /// <summary>
        /// Health components already struck. The list is checked before each hit, so an enemy is
        /// damaged once per cast even though the sphere is tested every step.
        /// </summary>
        List<HealthComponent> hitlist = new List<HealthComponent>();

        bool playedEffect;

        AimRequest request;

        public override void OnEnter()
        {
            base.OnEnter();

            if (cameraTargetParams)
            {
                request = cameraTargetParams.RequestAimType(CameraTargetParams.AimType.Aura);
            }

            // 0.4 seconds of lunge plus 0.15 seconds of startup gives 0.55 seconds.
            duration = 0.4f + startupTime;

            StartAimMode(2, false);

            characterBody.isSprinting = false;

            behaviour.canExecute = false;

            if (NetworkServer.active)
            {
                // The buff length equals duration, so invincibility covers both the startup and
                // the lunge.
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, duration);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The sprint state doubles as the phase flag: false during startup, true once fixedAge
            // reaches 0.15.
            bool isSprinting = fixedAge >= startupTime;

            characterBody.isSprinting = isSprinting;

            if (isSprinting)
            {
                // playedEffect limits the sound and the overlays to the first lunge step.
                if (!playedEffect)
                {
                    playedEffect = true;

                    Util.PlaySound("Play_merc_shift_start", gameObject);

                    Transform modelTransform = GetModelTransform();
                    if (modelTransform)
                    {
                        CharacterModel characterModel = modelTransform.GetComponent<CharacterModel>();
                        if (characterModel)
                        {
                            TemporaryOverlay shieldingOverlay = modelTransform.gameObject.AddComponent<TemporaryOverlay>();

                            shieldingOverlay.duration = 0.6f;
                            shieldingOverlay.animateShaderAlpha = true;
                            shieldingOverlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
                            shieldingOverlay.destroyComponentOnEnd = true;
                            shieldingOverlay.originalMaterial = LegacyResourcesAPI.Load<Material>("Materials/matMercEvisTarget");
                            shieldingOverlay.AddToCharacerModel(characterModel);

                            TemporaryOverlay flashingOverlay = modelTransform.gameObject.AddComponent<TemporaryOverlay>();
                            flashingOverlay.duration = 0.7f;
                            flashingOverlay.animateShaderAlpha = true;
                            flashingOverlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
                            flashingOverlay.destroyComponentOnEnd = true;
                            flashingOverlay.originalMaterial = LegacyResourcesAPI.Load<Material>("Materials/matHuntressFlashExpanded");
                            flashingOverlay.AddToCharacerModel(characterModel);
                        }
                    }
                }

                // Reach is the body's radius plus 18 units from the user's position, tested again
                // every step as the user moves.
                Collider[] colliders = Physics.OverlapSphere(base.transform.position, base.characterBody.radius + 18, LayerIndex.entityPrecise.mask);
                for (int i = 0; i < colliders.Length; i++)
                {
                    HurtBox hurtbox = colliders[i].GetComponent<HurtBox>();
                    if (hurtbox && hurtbox.healthComponent != healthComponent && hurtbox.healthComponent.alive && hurtbox.healthComponent.body && hurtbox.healthComponent.body.teamComponent && TeamMask.GetEnemyTeams(teamComponent.teamIndex).HasTeam(hurtbox.healthComponent.body.teamComponent.teamIndex) && !hitlist.Contains(hurtbox.healthComponent))
                    {
                        hitlist.Add(hurtbox.healthComponent);

                        // The impact effect is spawned wherever this code runs, while damage is
                        // applied only on the server.
                        EffectManager.SimpleEffect(Prefabs.Load<GameObject>("RoR2/Base/Lightning/LightningStrikeImpact.prefab"), hurtbox.transform.position, Quaternion.identity, false);

                        if (NetworkServer.active)
                        {
                            DamageInfo damageInfo = new DamageInfo();

                            damageInfo.damage = damageStat * Configs.specialOverloadingDamage.Value;
                            damageInfo.attacker = gameObject;
                            damageInfo.inflictor = gameObject;
                            damageInfo.force = Vector3.zero;
                            damageInfo.crit = RollCrit();
                            damageInfo.procChainMask = default(ProcChainMask);
                            damageInfo.procCoefficient = 1f;
                            damageInfo.position = hurtbox.transform.position;
                            damageInfo.damageColorIndex = DamageColorIndex.Default;
                            damageInfo.damageType = DamageTypeCombo.GenericSpecial;
                            hurtbox.healthComponent.TakeDamage(damageInfo);

                            // The game's on-hit handlers are called by hand so they run for this
                            // direct TakeDamage call, using the same DamageInfo.
                            GlobalEventManager.instance.OnHitEnemy(damageInfo, hurtbox.healthComponent.gameObject);
                            GlobalEventManager.instance.OnHitAll(damageInfo, hurtbox.healthComponent.gameObject);
                        }
                    }
                }

                Vector3 direction = GetAimRay().direction;

                // At 200 units per second over the 0.4-second lunge, the user travels about 80
                // units and follows the aim as it changes.
                characterMotor.rootMotion += direction * 200 * Time.fixedDeltaTime;
            }
            else
            {
                // Forcing the user off the ground and zeroing velocity on each startup step holds
                // them in place instead of letting them fall.
                characterMotor.Motor.ForceUnground();
                characterMotor.velocity = Vector3.zero;
            }

            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            if (cameraTargetParams)
            {
                request.Dispose();
            }

            behaviour.canExecute = true;

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
