// Stand-in for the game's body side (body, stats, buffs, teams, hurtboxes, motor, model parts): plain, just what the plug-in calls.
using EntityStates;
using System;
using System.Collections.Generic;
using KinematicCharacterController;
using R2API;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Models a character body whose stats are recomputed from its base values, level and the
    /// RecalculateStatsAPI arguments whenever its level or buffs change, and are then passed to its
    /// HealthComponent. Buffs are counted per catalog index, and timed buffs count down each
    /// physics step and drop their stacks when they run out. Alongside the body sit team masks, a
    /// motor on a flat plane, a seeded generator, and a buff catalog that VanillaContent fills with
    /// the game's own buffs before anything else is registered.
    /// </summary>
    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags
        {
            None = 0,
            ImmuneToExecutes = 1 << 0,
            ImmuneToGoo = 1 << 1,
            HasBackstabImmunity = 1 << 2,
            OverheatImmune = 1 << 3,
            ImmuneToVoidDeath = 1 << 4,
            Mechanical = 1 << 5
        }

        public string baseNameToken;
        public string subtitleNameToken;
        public BodyFlags bodyFlags;
        public GameObject _defaultCrosshairPrefab;
        public Texture portraitIcon;
        public Color bodyColor;
        public bool isPlayerControlled;
        public bool isBoss;
        public float radius = 1f;

        public float baseMaxHealth;
        public float levelMaxHealth;
        public float baseRegen;
        public float levelRegen;
        public float baseDamage;
        public float levelDamage;
        public float baseMoveSpeed;
        public float baseArmor;
        public float baseAttackSpeed = 1f;
        public float baseCrit = 1f;

        private float _level = 1f;
        private readonly List<int> buffCounts = new List<int>();
        private readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();

        private class TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        public float damage { get; private set; }
        public float maxHealth { get; private set; }
        public float maxShield { get; private set; }
        public float armor { get; private set; }
        public float attackSpeed { get; private set; }
        public float regen { get; private set; }
        public float moveSpeed { get; private set; }
        public float crit { get; private set; }
        public float curse { get; private set; }
        public bool isSprinting { get; set; }

        public float level
        {
            get => _level;
            set
            {
                _level = value;
                RecalculateStats();
            }
        }

        public CharacterMaster master { get; internal set; }
        public GameObject masterObject => master ? master.gameObject : null;
        public Vector3 corePosition => transform.position;

        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public Inventory inventory => master ? master.inventory : GetComponent<Inventory>();

        public HurtBox mainHurtBox
        {
            get
            {
                var group = GetComponentInChildren<HurtBoxGroup>();
                if (group && group.mainHurtBox)
                {
                    return group.mainHurtBox;
                }
                return GetComponentInChildren<HurtBox>();
            }
        }

        public bool isElite
        {
            get
            {
                foreach (var index in BuffCatalog.eliteBuffIndices)
                {
                    if (HasBuff(index))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private void Awake()
        {
            RecalculateStats();
        }

        private void Start()
        {
            RecalculateStats();
        }

        private void FixedUpdate()
        {
            if (timedBuffs.Count == 0)
            {
                return;
            }
            foreach (var timed in timedBuffs.ToArray())
            {
                timed.timer -= Time.fixedDeltaTime;
                if (timed.timer <= 1e-4f && timedBuffs.Remove(timed))
                {
                    RemoveBuff(timed.buffIndex);
                }
            }
        }

        public void RecalculateStats()
        {
            var args = RecalculateStatsAPI.Raise(this);
            float levelsAbove = _level - 1f;
            float oldMaxHealth = maxHealth;
            float oldMaxShield = maxShield;

            curse = args.baseCurseAdd;
            maxHealth = (baseMaxHealth + levelMaxHealth * levelsAbove + args.baseHealthAdd) * (1f + args.healthMultAdd) / (1f + curse);
            maxShield = args.baseShieldAdd;
            damage = (baseDamage + levelDamage * levelsAbove + args.baseDamageAdd) * (1f + args.damageMultAdd);
            armor = baseArmor + args.armorAdd;
            attackSpeed = (baseAttackSpeed + args.baseAttackSpeedAdd) * (1f + args.attackSpeedMultAdd);
            regen = (baseRegen + levelRegen * levelsAbove + args.baseRegenAdd) * (1f + args.regenMultAdd);
            moveSpeed = baseMoveSpeed * (1f + args.moveSpeedMultAdd) / (1f + args.moveSpeedReductionMultAdd);
            // Crit is the base value alone, with no stat-argument additions, unlike the game's
            // recalculation, which adds item and API crit bonuses.
            crit = baseCrit;

            var health = healthComponent;
            if (health)
            {
                health.OnStatsChanged(oldMaxHealth, oldMaxShield);
            }
        }

        public bool RollCrit()
        {
            return crit > 0f && RoR2Application.rng.RangeFloat(0f, 100f) < crit;
        }

        public int GetBuffCount(BuffIndex buffIndex)
        {
            int i = (int)buffIndex;
            return i >= 0 && i < buffCounts.Count ? buffCounts[i] : 0;
        }

        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;
        public bool HasBuff(BuffIndex buffIndex) => GetBuffCount(buffIndex) > 0;
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef)
            {
                AddBuff(buffDef.buffIndex);
            }
        }

        public void AddBuff(BuffIndex buffIndex)
        {
            var def = BuffCatalog.GetBuffDef(buffIndex);
            // Any index with no catalog entry throws here, BuffIndex.None among them, while the
            // game's AddBuff and RemoveBuff just return on BuffIndex.None.
            if (!def)
            {
                throw new ArgumentOutOfRangeException(nameof(buffIndex), "no such buff in the catalog");
            }
            if (!def.canStack && HasBuff(buffIndex))
            {
                return;
            }
            int i = (int)buffIndex;
            while (buffCounts.Count <= i)
            {
                buffCounts.Add(0);
            }
            buffCounts[i]++;
            RecalculateStats();
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (buffDef)
            {
                RemoveBuff(buffDef.buffIndex);
            }
        }

        public void RemoveBuff(BuffIndex buffIndex)
        {
            if (!BuffCatalog.GetBuffDef(buffIndex))
            {
                throw new ArgumentOutOfRangeException(nameof(buffIndex), "no such buff in the catalog");
            }
            if (!HasBuff(buffIndex))
            {
                return;
            }
            buffCounts[(int)buffIndex]--;
            RecalculateStats();
        }

        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            AddTimedBuff(buffDef, duration, int.MaxValue);
        }

        public void AddTimedBuff(BuffDef buffDef, float duration, int maxStacks)
        {
            if (!buffDef || buffDef.buffIndex == BuffIndex.None)
            {
                return;
            }
            var index = buffDef.buffIndex;
            if (!buffDef.canStack)
            {
                // One stack only: a timed one is refreshed, a permanent one is left alone.
                var existing = timedBuffs.Find(t => t.buffIndex == index);
                if (existing != null)
                {
                    existing.timer = Mathf.Max(existing.timer, duration);
                }
                else if (!HasBuff(index))
                {
                    timedBuffs.Add(new TimedBuff { buffIndex = index, timer = duration });
                    AddBuff(index);
                }
                return;
            }
            timedBuffs.Add(new TimedBuff { buffIndex = index, timer = duration });
            AddBuff(index);
            while (timedBuffs.FindAll(t => t.buffIndex == index).Count > maxStacks)
            {
                timedBuffs.Remove(timedBuffs.Find(t => t.buffIndex == index));
                RemoveBuff(index);
            }
        }

        public void ClearTimedBuffs(BuffDef buffDef)
        {
            if (!buffDef)
            {
                return;
            }
            var index = buffDef.buffIndex;
            int removed = timedBuffs.RemoveAll(t => t.buffIndex == index);
            for (int i = 0; i < removed; i++)
            {
                RemoveBuff(index);
            }
        }
    }

    public enum TeamIndex
    {
        None = -1,
        Neutral = 0,
        Player,
        Monster,
        Lunar,
        Void,
        Count
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            if (gameObject)
            {
                var team = gameObject.GetComponent<TeamComponent>();
                if (team)
                {
                    return team.teamIndex;
                }
            }
            return TeamIndex.None;
        }
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public struct TeamMask
    {
        internal int mask;

        public static TeamMask none => new TeamMask();
        internal static TeamMask all => new TeamMask { mask = (1 << (int)TeamIndex.Count) - 1 };

        public static TeamMask allButNeutral
        {
            get
            {
                var m = all;
                m.RemoveTeam(TeamIndex.Neutral);
                return m;
            }
        }

        public void AddTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0 && teamIndex < TeamIndex.Count)
            {
                mask |= 1 << (int)teamIndex;
            }
        }

        public void RemoveTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0 && teamIndex < TeamIndex.Count)
            {
                mask &= ~(1 << (int)teamIndex);
            }
        }

        public bool HasTeam(TeamIndex teamIndex)
        {
            return teamIndex >= 0 && teamIndex < TeamIndex.Count && (mask & (1 << (int)teamIndex)) != 0;
        }

        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            var m = allButNeutral;
            m.RemoveTeam(teamIndex);
            return m;
        }

        public static TeamMask GetUnprotectedTeams(TeamIndex teamIndex)
        {
            var m = all;
            m.RemoveTeam(teamIndex);
            return m;
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;

        private void Awake()
        {
            if (!healthComponent)
            {
                healthComponent = GetComponentInParent<HealthComponent>();
            }
        }
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox mainHurtBox;
    }

    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public Vector3 rootMotion;
        public bool isGrounded = true;
        public float mass = 100f;

        private KinematicCharacterMotor motor;

        public KinematicCharacterMotor Motor => motor ?? (motor = new KinematicCharacterMotor(this));

        // The pull while airborne, and how fast the ground's friction slows a body pushed along it.
        private const float gravity = 30f;
        private const float friction = 40f;

        // Root motion, then velocity, with gravity while airborne; the ground is flat at y = 0.
        private void FixedUpdate()
        {
            transform.position += rootMotion;
            rootMotion = Vector3.zero;
            if (velocity.y > 0f || transform.position.y > 0f)
            {
                isGrounded = false;
            }
            if (!isGrounded)
            {
                velocity.y -= gravity * Time.fixedDeltaTime;
            }
            // Position moves straight along the velocity with no collision against level geometry,
            // whereas in the game the kinematic motor resolves movement against colliders.
            transform.position += velocity * Time.fixedDeltaTime;
            if (!isGrounded && transform.position.y <= 0f && velocity.y <= 0f)
            {
                isGrounded = true;
                transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
            }
            if (isGrounded)
            {
                var along = new Vector3(velocity.x, 0f, velocity.z);
                velocity = along * (Mathf.Max(0f, along.magnitude - friction * Time.fixedDeltaTime) / Mathf.Max(along.magnitude, 1e-6f));
            }
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        // Seconds of freeze left.
        public float frozenTimer { get; private set; }

        public void SetFrozen(float duration)
        {
            frozenTimer = Mathf.Max(frozenTimer, duration);
        }

        private void FixedUpdate()
        {
            frozenTimer = Mathf.Max(0f, frozenTimer - Time.fixedDeltaTime);
        }
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;
    }

    public class RoR2Application
    {
        /// <summary>
        /// The seed is fixed, so every run draws the same sequence, unlike the game, which seeds
        /// this generator from the clock.
        /// </summary>
        public static Xoroshiro128Plus rng = new Xoroshiro128Plus(1234567UL);
    }

    public class Xoroshiro128Plus
    {
        private ulong s0;
        private ulong s1;

        public Xoroshiro128Plus(ulong seed)
        {
            // Split the seed into two non-zero state words.
            s0 = SplitMix(ref seed);
            s1 = SplitMix(ref seed);
        }

        private static ulong SplitMix(ref ulong x)
        {
            x += 0x9E3779B97F4A7C15UL;
            ulong z = x;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        private static ulong Rotl(ulong x, int k) => (x << k) | (x >> (64 - k));

        public ulong nextUlong
        {
            get
            {
                ulong a = s0;
                ulong b = s1;
                ulong result = a + b;
                b ^= a;
                s0 = Rotl(a, 24) ^ b ^ (b << 16);
                s1 = Rotl(b, 37);
                return result;
            }
        }

        // In [0, 1).
        public float nextNormalizedFloat => (float)((nextUlong >> 40) * (1.0 / (1UL << 24)));

        public float RangeFloat(float minInclusive, float maxExclusive)
        {
            return minInclusive + (maxExclusive - minInclusive) * nextNormalizedFloat;
        }

        public int RangeInt(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            return minInclusive + (int)(nextUlong % (ulong)(maxExclusive - minInclusive));
        }
    }

    public enum BuffIndex
    {
        None = -1
    }

    public class BuffDef : ScriptableObject
    {
        public bool canStack;
        public bool isHidden;
        public Sprite iconSprite;
        public Color buffColor = Color.white;
        public bool isDebuff;
        internal bool isElite;

        public BuffIndex buffIndex { get; internal set; } = BuffIndex.None;
    }

    public static class BuffCatalog
    {
        private static readonly List<BuffDef> defs = new List<BuffDef>();

        public static int buffCount
        {
            get
            {
                VanillaContent.Ensure();
                return defs.Count;
            }
        }

        public static BuffIndex[] eliteBuffIndices
        {
            get
            {
                VanillaContent.Ensure();
                return defs.FindAll(d => d.isElite).ConvertAll(d => d.buffIndex).ToArray();
            }
        }

        internal static void Add(BuffDef def)
        {
            VanillaContent.Ensure();
            if (!def || def.buffIndex != BuffIndex.None)
            {
                return;
            }
            def.buffIndex = (BuffIndex)defs.Count;
            defs.Add(def);
        }

        public static BuffDef GetBuffDef(BuffIndex buffIndex)
        {
            VanillaContent.Ensure();
            int i = (int)buffIndex;
            return i >= 0 && i < defs.Count ? defs[i] : null;
        }
    }

    public enum EquipmentIndex
    {
        None = -1
    }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex { get; internal set; } = EquipmentIndex.None;
    }

    public class EliteDef : ScriptableObject
    {
        public EquipmentDef eliteEquipmentDef;
    }

    // Creates the game's own buffs and the void elite once, before any other buff is registered.
    internal static class VanillaContent
    {
        internal static readonly BuffDef affixRed = Buff("AffixRed", true);
        internal static readonly BuffDef affixBlue = Buff("AffixBlue", true);
        internal static readonly BuffDef affixWhite = Buff("AffixWhite", true);
        internal static readonly BuffDef affixPoison = Buff("AffixPoison", true);
        internal static readonly BuffDef affixHaunted = Buff("AffixHaunted", true);
        internal static readonly BuffDef affixLunar = Buff("AffixLunar", true);
        internal static readonly BuffDef eliteEarth = Buff("EliteEarth", true);
        internal static readonly BuffDef eliteVoid = Buff("EliteVoid", true);
        internal static readonly BuffDef healingDisabled = Buff("HealingDisabled", false);
        internal static readonly BuffDef hiddenInvincibility = Buff("HiddenInvincibility", false);
        internal static readonly BuffDef cloak = Buff("Cloak", false);
        internal static readonly BuffDef bearVoidReady = Buff("BearVoidReady", false);
        internal static readonly EliteDef voidElite = VoidElite();

        // An explicit static constructor makes Ensure() run the initializers above.
        static VanillaContent()
        {
        }

        internal static void Ensure()
        {
        }

        private static BuffDef Buff(string name, bool elite)
        {
            var def = ScriptableObject.CreateInstance<BuffDef>();
            def.name = name;
            def.isElite = elite;
            BuffCatalog.Add(def);
            return def;
        }

        private static EliteDef VoidElite()
        {
            var equipment = ScriptableObject.CreateInstance<EquipmentDef>();
            equipment.name = "EliteVoidEquipment";
            // The void elite's equipment index is fixed at 0 here rather than assigned by the
            // game's equipment catalog.
            equipment.equipmentIndex = (EquipmentIndex)0;
            var elite = ScriptableObject.CreateInstance<EliteDef>();
            elite.name = "edVoid";
            elite.eliteEquipmentDef = equipment;
            return elite;
        }
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static BuffDef AffixRed => VanillaContent.affixRed;
            public static BuffDef AffixBlue => VanillaContent.affixBlue;
            public static BuffDef AffixWhite => VanillaContent.affixWhite;
            public static BuffDef AffixPoison => VanillaContent.affixPoison;
            public static BuffDef AffixHaunted => VanillaContent.affixHaunted;
            public static BuffDef AffixLunar => VanillaContent.affixLunar;
            public static BuffDef HealingDisabled => VanillaContent.healingDisabled;
            public static BuffDef HiddenInvincibility => VanillaContent.hiddenInvincibility;
            public static BuffDef Cloak => VanillaContent.cloak;
        }
    }

    public static class DLC1Content
    {
        public static class Buffs
        {
            public static BuffDef EliteEarth => VanillaContent.eliteEarth;
            public static BuffDef EliteVoid => VanillaContent.eliteVoid;
            public static BuffDef BearVoidReady => VanillaContent.bearVoidReady;
        }

        public static class Elites
        {
            public static EliteDef Void => VanillaContent.voidElite;
        }
    }
}
