/*
 * Recalls the boomerang and, when GetSampleCount(2) returns more than zero, also dashes the user
 * toward where the boomerang was. OnEnter measures the distance and direction to the boomerang. It
 * scales that distance by the sample count and a config multiplier, then turns it into a speed
 * that covers it in dashDuration. On the authority, FixedUpdate pushes root motion and fires the
 * overlap attack each step of the dash. The secondary icon is swapped on enter and restored on
 * exit.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Audio;
using RoR2.Orbs;
using RoR2.Projectile;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Xenologist
{
    class SecondaryRecall : BaseXenoState
    {

        /// <summary>
        /// Total length of the state; the dash takes up only its first dashDuration seconds.
        /// </summary>
        float duration = 0.5f;
        float dashDuration = 0.25f;

        float distance;
        /// <summary>
        /// With zero samples, dash stays false and the distance is also zero, so nothing moves.
        /// </summary>
        bool dash;
        float speed;

        Vector3 direction;

        OverlapAttack attack;

        public override void OnEnter()
        {


            base.OnEnter();

            // The attack is built only where this body has authority, and FixedUpdate fires it
            // only under the same condition.
            if (isAuthority)
            {
                attack = NewOverlapAttack();

                skillLocator.secondary.skillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("secondary2");

                Util.PlaySound(behaviour.sound, gameObject);
            }

            if (behaviour && behaviour.boomerangBehaviour)
            {
                var samples = behaviour.GetSampleCount(2);
                dash = samples > 0;

                // Example: a boomerang 10 units away, a multiplier of 0.5 and 2 samples give 10
                // units, and speed becomes 10 / 0.25 = 40 units per second.
                distance = Vector3.Distance(transform.position, behaviour.boomerangBehaviour.transform.position) * (Configs.secondaryOverloadingDashMult.Value * samples);
                speed = distance / dashDuration;

                // Distance and direction are both taken before Recall is called, so they use the
                // boomerang's position at entry.
                direction = (behaviour.boomerangBehaviour.transform.position - transform.position).normalized;

                behaviour.boomerangBehaviour.Recall();
            }

            if (dash)
            {
                Util.PlaySound("Play_huntress_shift_start", gameObject);

                SmallHop(characterMotor, 5);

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
        }

        internal OverlapAttack NewOverlapAttack()
        {
            OverlapAttack overlap = new OverlapAttack();
            overlap.procChainMask = default;
            overlap.procCoefficient = 1;
            overlap.attacker = gameObject;
            overlap.inflictor = gameObject;
            overlap.teamIndex = characterBody.teamComponent.teamIndex;
            overlap.damage = characterBody.damage * Configs.secondaryOverloadingDashDamageMult.Value;
            overlap.forceVector = Vector3.back;
            overlap.hitEffectPrefab = Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniImpactVFXLightning.prefab");
            overlap.isCrit = RollCrit();
            overlap.damageColorIndex = DamageColorIndex.Default;
            overlap.damageType = DamageTypeCombo.GenericSecondary;
            overlap.maximumOverlapTargets = 100;
            // Array.Find returns null when the model has no hit box group named "Dash".
            overlap.hitBoxGroup = Array.Find(GetModelTransform().GetComponentsInChildren<HitBoxGroup>(), element => element.groupName == "Dash");

            return overlap;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The fixedAge <= dashDuration bound keeps the total push near speed × dashDuration,
            // which is the scaled distance. The same attack instance is fired on every step.
            if (dash && isAuthority && fixedAge <= dashDuration)
            {
                attack.Fire(null);

                characterMotor.rootMotion += direction * speed * Time.fixedDeltaTime;
            }

            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
                return;
            }
        }

        public override void OnExit()
        {
            if (isAuthority)
            {
                // OnExit runs on any exit, so an interrupted recall also gets its icon back.
                skillLocator.secondary.skillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("secondary");
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Vehicle sits above the PrioritySkill used by the other states here, so fewer states
            // can cut the recall short.
            return InterruptPriority.Vehicle;
        }
    }
}
