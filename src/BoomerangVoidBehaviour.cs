using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace Xenologist
{
    /// <summary>
    /// On the boomerang's void hit effect, which lives 0.5 s. While it lives the boomerang's visual is
    /// hidden and the target is struck count times for damage as void damage from attacker. The
    /// strikes have no inflictor, so they never start another re-strike. The visual returns when it
    /// goes.
    /// </summary>
    class BoomerangVoidBehaviour : MonoBehaviour
    {
        public int count;
        public GameObject projectile;
        public float damage;
        public CharacterBody attacker;
        public HealthComponent target;
        private GameObject visual;
        private int strikes;

        private void Start()
        {
            ProjectileController controller = projectile ? projectile.GetComponent<ProjectileController>() : null;
            if (controller && controller.ghost)
            {
                visual = controller.ghost.gameObject;
                visual.SetActive(false);
            }
        }

        private void FixedUpdate()
        {
            // One strike per step until all have landed.
            if (strikes < count && target && target.alive)
            {
                strikes++;
                DamageInfo damageInfo = new DamageInfo();
                damageInfo.attacker = attacker.gameObject;
                damageInfo.damage = damage;
                damageInfo.damageColorIndex = DamageColorIndex.Void;
                damageInfo.position = target.body.corePosition;
                damageInfo.procCoefficient = 1f;
                target.TakeDamage(damageInfo);
            }
        }

        private void OnDestroy()
        {
            if (visual)
            {
                visual.SetActive(true);
            }
        }
    }
}
