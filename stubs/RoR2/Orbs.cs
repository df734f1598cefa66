// Stand-in for the game's orbs: plain timed arrivals, just what the plug-in calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2.Orbs
{
    /// <summary>Travels from origin to its target in distance / speed seconds (or overrideDuration), then arrives.</summary>
    public class Orb
    {
        /// <summary>
        /// Orbs here are timed: adding one works out its flight time from distance and speed (or a
        /// heal orb's override), a hidden object subtracts each physics step from it, and at zero
        /// the orb is dropped and its arrival applies damage, healing or a further bounce.
        /// </summary>
        public Vector3 origin;
        public HurtBox target;
        public float duration { get; internal set; }

        internal float timeLeft;

        protected virtual float speed => 60f;

        internal virtual void Begin()
        {
            duration = target ? Vector3.Distance(origin, target.transform.position) / speed : 0f;
        }

        public virtual void OnArrival()
        {
        }

        protected void Strike(float damage, GameObject attacker, bool crit, DamageColorIndex color, ProcChainMask procChainMask, float procCoefficient)
        {
            if (!target || !target.healthComponent)
            {
                return;
            }
            target.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = attacker,
                damage = damage,
                crit = crit,
                damageColorIndex = color,
                position = target.transform.position,
                procChainMask = procChainMask,
                procCoefficient = procCoefficient
            });
        }
    }

    /// <summary>Holds flying orbs; a hidden live object advances them each world step.</summary>
    public class OrbManager
    {
        public static OrbManager instance { get; } = new OrbManager();

        private readonly List<Orb> orbs = new List<Orb>();
        private GameObject driver;

        public IReadOnlyList<Orb> flying => orbs;

        public void AddOrb(Orb orb)
        {
            if (!driver)
            {
                // A fresh world (or the first orb): nothing left from an earlier one flies on.
                orbs.Clear();
                driver = new GameObject("OrbManager");
                driver.AddComponent<OrbStepper>();
            }
            orb.Begin();
            orb.timeLeft = orb.duration;
            orbs.Add(orb);
        }

        internal void Step(float dt)
        {
            foreach (Orb orb in orbs.ToList())
            {
                orb.timeLeft -= dt;
                if (orb.timeLeft <= 0f)
                {
                    orbs.Remove(orb);
                    orb.OnArrival();
                }
            }
        }
    }

    internal class OrbStepper : MonoBehaviour
    {
        private void FixedUpdate()
        {
            OrbManager.instance.Step(Time.fixedDeltaTime);
        }
    }

    public class LightningOrb : Orb
    {
        public enum LightningType
        {
            Ukulele
        }

        public float damageValue;
        public bool isCrit;
        public int bouncesRemaining;
        public TeamIndex teamIndex;
        public GameObject attacker;
        public List<HealthComponent> bouncedObjects;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public LightningType lightningType;
        public DamageColorIndex damageColorIndex;
        public float range = 20f;

        protected override float speed => 100f;

        public override void OnArrival()
        {
            Strike(damageValue, attacker, isCrit, damageColorIndex, procChainMask, procCoefficient);
            if (bouncesRemaining <= 0 || !target)
            {
                return;
            }
            if (bouncedObjects == null)
            {
                bouncedObjects = new List<HealthComponent>();
            }
            if (target.healthComponent)
            {
                bouncedObjects.Add(target.healthComponent);
            }
            Vector3 here = target.transform.position;
            HurtBox next = PickNextTarget(here);
            if (!next)
            {
                return;
            }
            var bounce = (LightningOrb)MemberwiseClone();
            bounce.origin = here;
            bounce.target = next;
            bounce.bouncesRemaining = bouncesRemaining - 1;
            OrbManager.instance.AddOrb(bounce);
        }

        /// <summary>The nearest live hurtbox of another team within range that was not struck yet.</summary>
        public HurtBox PickNextTarget(Vector3 position)
        {
            var search = new BullseyeSearch
            {
                searchOrigin = position,
                searchDirection = Vector3.zero,
                teamMaskFilter = TeamMask.all,
                filterByLoS = false,
                sortMode = BullseyeSearch.SortMode.Distance,
                maxDistanceFilter = range
            };
            search.teamMaskFilter.RemoveTeam(teamIndex);
            search.RefreshCandidates();
            return search.GetResults().FirstOrDefault(h => bouncedObjects == null || !bouncedObjects.Contains(h.healthComponent));
        }
    }

    public class HealOrb : Orb
    {
        public float healValue;
        public float overrideDuration;

        internal override void Begin()
        {
            base.Begin();
            if (overrideDuration > 0f)
            {
                duration = overrideDuration;
            }
        }

        public override void OnArrival()
        {
            if (target && target.healthComponent)
            {
                target.healthComponent.Heal(healValue, default, true);
            }
        }
    }

    public class DevilOrb : Orb
    {
        public enum EffectType
        {
            Skull
        }

        public float damageValue;
        public bool isCrit;
        public TeamIndex teamIndex;
        public GameObject attacker;
        public DamageColorIndex damageColorIndex;
        public float scale = 1f;
        public ProcChainMask procChainMask;
        public EffectType effectType;

        public override void OnArrival()
        {
            Strike(damageValue, attacker, isCrit, damageColorIndex, procChainMask, 1f);
        }
    }
}
