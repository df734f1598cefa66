/*
 * Charges a shot for a time scaled by attack speed, then releases it on exit. OnEnter parents a
 * charge effect to the muzzle and matches its particle duration to the state length. FixedUpdate
 * keeps the user from sprinting and ends the state. OnExit hops the user back, destroys the effect
 * and, on the authority, fires the orb projectile.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Audio;
using RoR2.Orbs;
using RoR2.Projectile;
using System;
using UnityEngine;

namespace Xenologist
{
    class Special : BaseXenoState
    {
        float baseDuration = 0.5f;

        float duration;

        GameObject chargeInstance;

        public override void OnEnter()
        {
            base.OnEnter();

            // Example: 0.5 / 1.25 attack speed = 0.4 seconds.
            duration = baseDuration / attackSpeedStat;

            PlayCrossfade("Body", "ArrowBarrageLoop", 0.1f);
            Transform muzzle = FindModelChild("Muzzle");

            chargeInstance = UnityEngine.Object.Instantiate(Prefabs.Load<GameObject>("RoR2/Base/LunarWisp/LunarWispBombChargeUp.prefab"), muzzle.position, Quaternion.identity);
            chargeInstance.transform.parent = muzzle;
            chargeInstance.transform.localScale = Vector3.one * 0.5f;

            // Hierarchy scaling makes each particle system follow the 0.5 scale set on the parent
            // instead of keeping its own size.
            foreach (ParticleSystem particleSystem in chargeInstance.GetComponentsInChildren<ParticleSystem>())
            {
                ParticleSystem.MainModule main = particleSystem.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }

            ScaleParticleSystemDuration durationScaler = chargeInstance.GetComponent<ScaleParticleSystemDuration>();
            if (durationScaler)
            {
                // Both values are set to duration so the charge effect lasts exactly as long as
                // the state.
                durationScaler.newDuration = duration;
                durationScaler.initialDuration = duration;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            characterBody.isSprinting = false;

            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // The shot is released from OnExit, which runs on every exit, so an interrupted charge
            // still fires.
            SmallHop(characterMotor, 15);
            // Adds 40 units per second of velocity opposite the aim direction, pushing the user
            // away from the shot.
            characterMotor.velocity += -GetAimRay().direction * 40;

            Destroy(chargeInstance);

            PlayAnimation("Body", "Idle");
            PlayAnimation("FullBody, Override", "FireArrowRain");

            Util.PlaySound("Play_MULT_m1_snipe_shoot", gameObject);

            // Combines the special tag with the BonusToLowHealth flag, then adds the modded
            // collect type by reference, so the projectile carries all three.
            DamageTypeCombo damageType = DamageTypeCombo.GenericSpecial | (DamageTypeCombo)DamageType.BonusToLowHealth;
            DamageAPI.AddModdedDamageType(ref damageType, Prefabs.collect);

            if (isAuthority)
            {
                Ray aimRay = GetAimRay();

                FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                {
                    crit = RollCrit(),
                    damage = damageStat * Configs.specialBaseDamage.Value,
                    damageTypeOverride = damageType,
                    damageColorIndex = DamageColorIndex.Default,
                    force = 500f,
                    owner = gameObject,
                    position = aimRay.origin,
                    procChainMask = default,
                    projectilePrefab = Prefabs.baseSpecialOrbProjectile,
                    rotation = Quaternion.LookRotation(aimRay.direction),
                    useFuseOverride = false,
                    target = null
                };
                ProjectileManager.instance.FireProjectile(fireProjectileInfo);
            }


            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
