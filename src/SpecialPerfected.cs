/*
 * Plays a stomp effect and sound on entry. Then, on the server, it kills the user if their health
 * is at or below a threshold, or else kills the tracker's current target. The state ends after 0.5
 * seconds.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Xenologist
{
    class SpecialPerfected : BaseXenoState
    {
        float duration = 0.5f;

        public override void OnEnter()
        {
            base.OnEnter();

            EffectManager.SimpleEffect(Prefabs.Load<GameObject>("RoR2/Base/Shopkeeper/ShopkeeperKickFromShopExplosion.prefab"), characterBody.corePosition, Quaternion.identity, false);
            Util.PlaySound(EntityStates.NewtMonster.KickFromShop.stompSoundString, gameObject);

            if (NetworkServer.active)
            {
                float curseValue = healthComponent.GetHealthBarValues().curseFraction;

                // The curse fraction is added to the configured setting. A setting of 0.25 with a
                // curse of 0.1 gives 0.35, so a 400-health user at 140 or less takes the first
                // branch.
                float threshold = Configs.specialPerfectedExecuteThreshold.Value + curseValue;

                if(healthComponent.health <= healthComponent.fullHealth * threshold)
                {
                    healthComponent.Suicide(gameObject, null, default);
                }
                else if (tracker.target && tracker.target.body)
                {
                    // Reached only when the user is above the threshold and the tracker has a
                    // target with a body; otherwise nothing further happens.
                    EffectManager.SimpleEffect(Prefabs.Load<GameObject>("RoR2/Base/Common/PlayerDeathEffect.prefab"), tracker.target.body.corePosition, Quaternion.identity, true);

                    tracker.target.Suicide(gameObject, null, default);
                }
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
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
