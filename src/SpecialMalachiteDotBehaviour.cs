using RoR2;
using UnityEngine;

namespace Xenologist
{
    /// <summary>
    /// Added to enemies struck by Corruption Surge. Every tick rate seconds while its body is in the
    /// air it deals the attacker's damage times the malachite damage. It removes itself once the body
    /// is on the ground or dead; a body without a motor counts as on the ground.
    /// </summary>
    class SpecialMalachiteDotBehaviour : MonoBehaviour
    {
        public CharacterBody attacker;
        private HealthComponent healthComponent;
        private CharacterMotor motor;
        private float stopwatch;

        private void Start()
        {
            healthComponent = GetComponent<HealthComponent>();
            motor = GetComponent<CharacterMotor>();
        }

        private void FixedUpdate()
        {
            if (!healthComponent.alive || !motor || motor.isGrounded)
            {
                Destroy(this);
                return;
            }
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= Configs.specialMalachiteRate.Value)
            {
                stopwatch = 0f;
                DamageInfo damageInfo = new DamageInfo();
                damageInfo.attacker = attacker.gameObject;
                damageInfo.damage = attacker.damage * Configs.specialMalachiteDamage.Value;
                damageInfo.crit = attacker.RollCrit();
                damageInfo.position = transform.position;
                damageInfo.damageColorIndex = DamageColorIndex.Default;
                damageInfo.procCoefficient = 1f;
                healthComponent.TakeDamage(damageInfo);
            }
        }
    }
}
