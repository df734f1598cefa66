// Stand-in for the game's health, damage and damage-over-time types: plain, just what the plug-in calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Handles health, damage and damage over time: TakeDamage and InflictDot hand off to the On
    /// hook chains, which end in ApplyDamage and ApplyDot. ApplyDamage scales a hit for crit and
    /// armor, then drains barrier, then shield, then health. It applies knockback and freeze, and
    /// raises the death event once health reaches zero. Each DotController ticks its stacks into
    /// TakeDamage every 0.2 seconds.
    /// </summary>
    public class HealthComponent : MonoBehaviour
    {
        public struct HealthBarValues
        {
            public float curseFraction;
        }

        public float health;
        public float shield;
        public float barrier;

        private bool statsApplied;

        // The last accepted hit.
        public DamageInfo lastDamageInfo { get; private set; }

        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => health > 0f;
        public float fullHealth => body ? body.maxHealth : 0f;
        public float fullShield => body ? body.maxShield : 0f;

        public float Networkhealth
        {
            get => health;
            set => health = value;
        }

        private void Awake()
        {
            var b = body;
            if (b)
            {
                b.RecalculateStats();
            }
        }

        // Called by the body after each stat recalculation.
        internal void OnStatsChanged(float oldMaxHealth, float oldMaxShield)
        {
            if (!statsApplied)
            {
                statsApplied = true;
                health = fullHealth;
                shield = fullShield;
                return;
            }
            if (!alive)
            {
                return;
            }
            if (fullHealth > oldMaxHealth)
            {
                health += fullHealth - oldMaxHealth;
            }
            if (fullShield > oldMaxShield)
            {
                shield += fullShield - oldMaxShield;
            }
            health = Mathf.Min(health, fullHealth);
            shield = Mathf.Min(shield, fullShield);
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            global::On.RoR2.HealthComponent.InvokeTakeDamage(this, damageInfo);
        }

        // The real body of TakeDamage, run last in the hook chain.
        internal void ApplyDamage(DamageInfo damageInfo)
        {
            if (damageInfo == null || damageInfo.rejected || !alive)
            {
                return;
            }
            var b = body;
            if (b && ((b.master && b.master.godMode) || b.HasBuff(RoR2Content.Buffs.HiddenInvincibility)))
            {
                return;
            }

            float amount = damageInfo.damage;
            if (damageInfo.crit)
            {
                amount *= 2f;
            }
            if ((damageInfo.damageType & DamageType.BypassArmor) == DamageType.Generic)
            {
                float armor = b ? b.armor : 0f;
                amount *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            }
            // No one-shot protection is applied, so BypassOneShotProtection has no effect here,
            // while the game caps such hits on players unless that flag is set.
            amount = Mathf.Max(0f, amount);

            lastDamageInfo = damageInfo;

            float rest = amount;
            float fromBarrier = Mathf.Min(barrier, rest);
            barrier -= fromBarrier;
            rest -= fromBarrier;
            float fromShield = Mathf.Min(shield, rest);
            shield -= fromShield;
            rest -= fromShield;
            health = Mathf.Max(0f, health - rest);

            if (damageInfo.force.sqrMagnitude > 0f)
            {
                TakeDamageForce(damageInfo.force);
            }
            var stateOnHurt = GetComponent<SetStateOnHurt>();
            if (alive && stateOnHurt && (damageInfo.damageType & DamageType.Freeze2s) != DamageType.Generic)
            {
                // Only a countdown is kept here, while in the game freezing also puts the victim
                // into a frozen state and lets it be executed at low health.
                stateOnHurt.SetFrozen(2f);
            }
            if (!alive)
            {
                Die(damageInfo);
            }
        }

        private void Die(DamageInfo damageInfo)
        {
            GlobalEventManager.RaiseCharacterDeath(new DamageReport(damageInfo, this));
        }

        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            var motor = GetComponent<CharacterMotor>();
            if (!motor)
            {
                return;
            }
            motor.velocity += force / motor.mass;
            if (motor.velocity.y > 0f)
            {
                motor.Motor.ForceUnground();
            }
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            var b = body;
            if (!alive || amount <= 0f || (b && b.HasBuff(RoR2Content.Buffs.HealingDisabled)))
            {
                return 0f;
            }
            float healed = Mathf.Max(0f, Mathf.Min(amount, fullHealth - health));
            health += healed;
            return healed;
        }

        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageTypeCombo damageType = default)
        {
            if (!alive)
            {
                return;
            }
            var info = new DamageInfo
            {
                attacker = killerOverride,
                inflictor = inflictorOverride,
                damage = health + shield + barrier,
                damageType = damageType,
                position = transform.position,
                procCoefficient = 0f
            };
            health = 0f;
            shield = 0f;
            barrier = 0f;
            Die(info);
        }

        public HealthBarValues GetHealthBarValues()
        {
            float curse = body ? body.curse : 0f;
            return new HealthBarValues { curseFraction = 1f - 1f / (1f + curse) };
        }
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public Vector3 position;
        public Vector3 force;
        public bool rejected;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public CharacterBody victimBody;
        public GameObject attacker;
        public TeamIndex attackerTeamIndex;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim)
        {
            this.damageInfo = damageInfo;
            victimBody = victim ? victim.body : null;
            attacker = damageInfo.attacker ? damageInfo.attacker : null;
            attackerTeamIndex = TeamComponent.GetObjectTeam(attacker);
        }
    }

    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        BypassArmor = 1u << 0,
        BypassOneShotProtection = 1u << 1,
        BypassBlock = 1u << 2,
        IgniteOnHit = 1u << 3,
        BonusToLowHealth = 1u << 4,
        Freeze2s = 1u << 5,
        Stun1s = 1u << 6,
        VoidDeath = 1u << 7,
        DoT = 1u << 8
    }

    // Which skill slot a hit came from.
    [Flags]
    public enum DamageSource
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8
    }

    public struct DamageTypeCombo : IEquatable<DamageTypeCombo>
    {
        public DamageType damageType;
        public DamageSource damageSource;
        // One bit per modded damage type reserved through DamageAPI.
        internal ulong moddedDamageTypes;

        public static DamageTypeCombo Generic => new DamageTypeCombo { damageType = DamageType.Generic };
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo { damageSource = DamageSource.Primary };
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo { damageSource = DamageSource.Secondary };
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo { damageSource = DamageSource.Special };

        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo { damageType = damageType };

        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b)
        {
            return new DamageTypeCombo
            {
                damageType = a.damageType | b.damageType,
                damageSource = a.damageSource | b.damageSource,
                moddedDamageTypes = a.moddedDamageTypes | b.moddedDamageTypes
            };
        }

        // Masks the damage type only; the source and modded types stay.
        public static DamageTypeCombo operator &(DamageTypeCombo a, DamageType b)
        {
            a.damageType &= b;
            return a;
        }

        // Against a plain DamageType only the damage type is compared.
        public static bool operator ==(DamageTypeCombo a, DamageType b) => a.damageType == b;
        public static bool operator !=(DamageTypeCombo a, DamageType b) => a.damageType != b;
        public static bool operator ==(DamageTypeCombo a, DamageTypeCombo b) => a.Equals(b);
        public static bool operator !=(DamageTypeCombo a, DamageTypeCombo b) => !a.Equals(b);

        public bool Equals(DamageTypeCombo other)
        {
            return damageType == other.damageType && damageSource == other.damageSource && moddedDamageTypes == other.moddedDamageTypes;
        }

        public override bool Equals(object obj) => obj is DamageTypeCombo other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(damageType, damageSource, moddedDamageTypes);
    }

    public enum DamageColorIndex
    {
        Default,
        Bleed,
        Item,
        WeakPoint,
        Void
    }

    public enum ProcType
    {
        ChainLightning,
        HealOrb
    }

    public struct ProcChainMask
    {
        internal uint mask;

        public void AddProc(ProcType procType)
        {
            mask |= 1u << (int)procType;
        }
    }

    public class GlobalEventManager
    {
        public struct HitRecord
        {
            public DamageInfo damageInfo;
            public GameObject victim;
        }

        public static event Action<DamageReport> onCharacterDeathServer;

        public static GlobalEventManager instance { get; } = new GlobalEventManager();

        private readonly List<HitRecord> enemyHits = new List<HitRecord>();

        // What OnHitEnemy was given.
        public IReadOnlyList<HitRecord> hitsEnemy => enemyHits;

        internal static void RaiseCharacterDeath(DamageReport report)
        {
            onCharacterDeathServer?.Invoke(report);
        }

        /// <summary>
        /// Hits are only recorded here, while the game's OnHitEnemy runs the attacker's on-hit item
        /// effects.
        /// </summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim)
        {
            enemyHits.Add(new HitRecord { damageInfo = damageInfo, victim = victim });
        }

        /// <summary>
        /// The body is empty, while the game's OnHitAll runs effects that trigger on any hit.
        /// </summary>
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject)
        {
        }
    }

    public static class FriendlyFireManager
    {
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex)
        {
            // A same-team hit never proceeds here, while the game lets it through when friendly
            // fire is on.
            return !victim || TeamComponent.GetObjectTeam(victim.gameObject) != attackerTeamIndex;
        }
    }

    public struct InflictDotInfo
    {
        public GameObject victimObject;
        public GameObject attackerObject;
        public HurtBox hitHurtBox;
        public ProcChainMask procChainMask;
        public DotController.DotIndex dotIndex;
        public float duration;
        public float damageMultiplier;
    }

    public class DotController : MonoBehaviour
    {
        public enum DotIndex
        {
            None = -1,
            Burn
        }

        public class DotStack
        {
            public DotIndex dotIndex { get; internal set; }
            public GameObject attackerObject { get; internal set; }
            public float timer { get; internal set; }
            public float damageMultiplier { get; internal set; }
            // Damage of one tick, fixed when the stack is inflicted.
            public float damagePerTick { get; internal set; }
            internal float tickTimer;
        }

        private const float tickInterval = 0.2f;

        private readonly List<DotStack> stacks = new List<DotStack>();

        public IReadOnlyList<DotStack> dotStacks => stacks;

        public static void InflictDot(GameObject victimObject, GameObject attackerObject, HurtBox hitHurtBox, ProcChainMask procChainMask, DotIndex dotIndex, float duration, float damageMultiplier)
        {
            var info = new InflictDotInfo
            {
                victimObject = victimObject,
                attackerObject = attackerObject,
                hitHurtBox = hitHurtBox,
                procChainMask = procChainMask,
                dotIndex = dotIndex,
                duration = duration,
                damageMultiplier = damageMultiplier
            };
            InflictDot(ref info);
        }

        public static void InflictDot(ref InflictDotInfo inflictDotInfo)
        {
            global::On.RoR2.DotController.InvokeInflictDot(ref inflictDotInfo);
        }

        // The real body of InflictDot, run last in the hook chain.
        internal static void ApplyDot(ref InflictDotInfo info)
        {
            if (!info.victimObject || info.dotIndex == DotIndex.None || info.duration <= 0f)
            {
                return;
            }
            var victim = info.victimObject.GetComponent<HealthComponent>();
            if (!victim || !victim.alive)
            {
                return;
            }
            var controller = info.victimObject.GetComponent<DotController>();
            if (!controller)
            {
                controller = info.victimObject.AddComponent<DotController>();
            }
            var attackerBody = info.attackerObject ? info.attackerObject.GetComponent<CharacterBody>() : null;
            float attackerDamage = attackerBody ? attackerBody.damage : 0f;
            controller.stacks.Add(new DotStack
            {
                dotIndex = info.dotIndex,
                attackerObject = info.attackerObject,
                timer = info.duration,
                damageMultiplier = info.damageMultiplier,
                damagePerTick = attackerDamage * info.damageMultiplier * tickInterval
            });
        }

        private void FixedUpdate()
        {
            var victim = GetComponent<HealthComponent>();
            foreach (var stack in stacks.ToArray())
            {
                stack.timer -= Time.fixedDeltaTime;
                stack.tickTimer += Time.fixedDeltaTime;
                if (stack.tickTimer >= tickInterval - 1e-4f)
                {
                    stack.tickTimer -= tickInterval;
                    if (victim && victim.alive && stack.damagePerTick > 0f)
                    {
                        victim.TakeDamage(new DamageInfo
                        {
                            attacker = stack.attackerObject ? stack.attackerObject : null,
                            damage = stack.damagePerTick,
                            damageType = DamageType.DoT,
                            position = transform.position,
                            procCoefficient = 0f
                        });
                    }
                }
                if (stack.timer <= 1e-4f)
                {
                    stacks.Remove(stack);
                }
            }
        }
    }
}
