/*
 * Aims and triggers a freezing blast. On the authority, OnEnter creates an area marker sized to
 * the configured radius, and Update moves it to wherever the aim ray hits. Once the fourth skill
 * key is released, FixedUpdate spawns the explosion effect and a blast at the marker and returns
 * to the main state. The state has no timer, so it lasts as long as the key is held.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Orbs;
using System;
using UnityEngine;
using static RoR2.HealthComponent;

namespace Xenologist
{
    class SpecialGlacial : BaseXenoState
    {
        GameObject areaIndicatorInstance;

        public override void OnEnter()
        {
            base.OnEnter();

            if (isAuthority)
            {
                behaviour.canExecute = false;

                // The marker starts at the user, so a blast before any aim hit lands there.
                areaIndicatorInstance = UnityEngine.Object.Instantiate(EntityStates.Huntress.ArrowRain.areaIndicatorPrefab, transform.position, Quaternion.identity);
                areaIndicatorInstance.transform.localScale = Vector3.one * Configs.specialGlacialRadius.Value;

                Util.PlaySound(EntityStates.Mage.Weapon.PrepWall.prepWallSoundString, gameObject);
            }
        }

        public override void Update()
        {
            base.Update();

            if (areaIndicatorInstance)
            {
                float maxDistance = 1000;

                // The aim ray is adjusted for the camera and its reach extended by
                // extraRaycastDistance. On a miss, the marker keeps its last position.
                if (Physics.Raycast(CameraRigController.ModifyAimRayIfApplicable(GetAimRay(), gameObject, out float extraRaycastDistance), out RaycastHit raycastHit, maxDistance + extraRaycastDistance, LayerIndex.world.mask | LayerIndex.entityPrecise.mask))
                {
                    areaIndicatorInstance.transform.position = raycastHit.point;
                    // Aligning up with the surface normal lays the marker flat on walls and slopes
                    // as well as on floors.
                    areaIndicatorInstance.transform.up = raycastHit.normal;
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && !inputBank.skill4.down)
            {
                float radius = Configs.specialGlacialRadius.Value;

                EffectManager.SpawnEffect(Prefabs.Load<GameObject>("RoR2/Base/EliteIce/AffixWhiteExplosion.prefab"), new EffectData
                {
                    origin = areaIndicatorInstance.transform.position,
                    rotation = Util.QuaternionSafeLookRotation(transform.forward),
                    scale = radius
                }, true);

                // FalloffModel.None deals full damage across the whole radius. Base force is the
                // damage setting times 110, so a setting of 6 gives 660.
                new BlastAttack
                {
                    attacker = gameObject,
                    baseDamage = damageStat * Configs.specialGlacialDamage.Value,
                    baseForce = Configs.specialGlacialDamage.Value * 110,
                    crit = RollCrit(),
                    damageType = DamageTypeCombo.GenericSpecial | (DamageTypeCombo)DamageType.Freeze2s,
                    falloffModel = BlastAttack.FalloffModel.None,
                    procCoefficient = 1,
                    radius = radius,
                    position = areaIndicatorInstance.transform.position,
                    attackerFiltering = AttackerFiltering.AlwaysHitSelf,
                    teamIndex = teamComponent.teamIndex
                }.Fire();


                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            if (isAuthority)
            {
                // This runs on any authority exit, including an interruption before release, so
                // canExecute is restored and the marker removed either way.
                Util.PlaySound(EntityStates.Mage.Weapon.PrepWall.fireSoundString, gameObject);

                behaviour.canExecute = true;

                Destroy(areaIndicatorInstance);
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
