/*
 * Streams a flame cone for a duration scaled by attack speed. OnEnter spawns the cone effect on a
 * muzzle child and starts a looping sound and an aura camera request. Update turns that child
 * toward the aim every frame. On the authority, FixedUpdate fires a short, wide bullet at an even
 * interval. OnExit undoes each of these and sets behaviour.canExecute back to true after OnEnter
 * set it false.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Xenologist
{
    class SpecialBlazing : BaseXenoState
    {
        float baseDuration = 1.5f;

        float duration;
        float stopwatch;

        GameObject fireConeEffect;
        Transform coneMuzzle;

        uint loopID;
        CameraTargetParams.AimRequest request;

        public override void OnEnter()
        {
            base.OnEnter();

            duration = baseDuration / attackSpeedStat;
            behaviour.canExecute = false;

            // The first child of the muzzle carries the cone effect and is the transform re-aimed
            // in Update.
            coneMuzzle = FindModelChild("Muzzle").GetChild(0);

            fireConeEffect = UnityEngine.Object.Instantiate(Prefabs.blazingSpecialConeFX, coneMuzzle);
            fireConeEffect.transform.localPosition = Vector3.zero;

            // The returned ID is kept so OnExit can stop this exact loop.
            loopID = Util.PlaySound("Play_lemurianBruiser_m2_loop", gameObject);
            Util.PlaySound("Play_lemurianBruiser_m2_shoot", gameObject);

            PlayAnimation("Body", "ArrowBarrageLoop");

            request = cameraTargetParams.RequestAimType(CameraTargetParams.AimType.Aura);
        }

        public override void Update()
        {
            base.Update();
            Ray aimRay = GetAimRay();
            if (coneMuzzle)
            {
                coneMuzzle.transform.forward = aimRay.direction;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            characterBody.isSprinting = false;

            stopwatch += Time.fixedDeltaTime;

            // Example: a duration of 1.5 and a hit count of 5 fire every 0.3 seconds. The
            // stopwatch is reset to zero rather than reduced, so time past the threshold is not
            // carried over.
            if (stopwatch >= duration / Configs.specialBlazingHitCount.Value && isAuthority)
            {
                stopwatch = 0;

                Ray aimRay = GetAimRay();

                // Radius 3 with maxDistance 25 makes a thick, short beam that world geometry stops
                // and that sets targets alight.
                new BulletAttack
                {
                    stopperMask = LayerIndex.world.mask,
                    owner = gameObject,
                    weapon = gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    minSpread = 0,
                    maxSpread = 0,
                    bulletCount = 1,
                    damage = damageStat * Configs.specialBlazingDamage.Value,
                    force = 500f,
                    tracerEffectPrefab = null,
                    muzzleName = "Muzzle",
                    hitEffectPrefab = Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab"),
                    isCrit = RollCrit(),
                    radius = 3f,
                    smartCollision = true,
                    damageType = DamageTypeCombo.GenericSpecial | (DamageTypeCombo)DamageType.IgniteOnHit,
                    maxDistance = 25f

                }.Fire();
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
                // Disposing the request takes the camera out of the aura aim mode requested in
                // OnEnter.
                request.Dispose();
            }

            PlayAnimation("Body", "Idle");
            PlayAnimation("FullBody, Override", "FireArrowRain");

            AkSoundEngine.StopPlayingID(loopID);
            Util.PlaySound("Play_lemurianBruiser_m2_end", gameObject);

            Destroy(fireConeEffect);

            behaviour.canExecute = true;

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
