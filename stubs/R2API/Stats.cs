// Stand-in for R2API's stat hook, modded damage types and deployable slots: plain, just what the plug-in calls.
using System.Collections.Generic;
using RoR2;

namespace R2API
{
    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        public class StatHookEventArgs
        {
            public float baseHealthAdd;
            public float healthMultAdd;
            public float baseShieldAdd;
            public float baseRegenAdd;
            public float regenMultAdd;
            public float baseDamageAdd;
            public float damageMultAdd;
            public float baseAttackSpeedAdd;
            public float attackSpeedMultAdd;
            public float moveSpeedMultAdd;
            public float moveSpeedReductionMultAdd;
            public float armorAdd;
            public float baseCurseAdd;
        }

        // Collects every subscriber's additions for one body.
        internal static StatHookEventArgs Raise(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }

    public static class DamageAPI
    {
        public struct ModdedDamageType
        {
            // One bit; 0 means none.
            internal ulong bit;
        }

        private static int reserved;

        /// <summary>
        /// Stops at 64 types here; R2API stores modded damage types in a growable bit array and
        /// sets no such limit.
        /// </summary>
        public static ModdedDamageType ReserveDamageType()
        {
            if (reserved >= 64)
            {
                throw new System.InvalidOperationException("No modded damage types left.");
            }
            return new ModdedDamageType { bit = 1UL << reserved++ };
        }

        public static void AddModdedDamageType(ref DamageTypeCombo damageType, ModdedDamageType moddedDamageType)
        {
            damageType.moddedDamageTypes |= moddedDamageType.bit;
        }

        public static void AddModdedDamageType(BulletAttack bulletAttack, ModdedDamageType moddedDamageType)
        {
            AddModdedDamageType(ref bulletAttack.damageType, moddedDamageType);
        }

        public static bool HasModdedDamageType(DamageInfo damageInfo, ModdedDamageType moddedDamageType)
        {
            return (damageInfo.damageType.moddedDamageTypes & moddedDamageType.bit) != 0;
        }
    }

    public static class DeployableAPI
    {
        public delegate int GetDeployableSameSlotLimit(CharacterMaster self, int deployableCountMultiplier);

        private static readonly Dictionary<DeployableSlot, GetDeployableSameSlotLimit> limits = new Dictionary<DeployableSlot, GetDeployableSameSlotLimit>();
        // New slots are numbered after a block kept for the game's own.
        private static int nextSlot = 100;

        public static DeployableSlot RegisterDeployableSlot(GetDeployableSameSlotLimit getDeployableSameSlotLimit)
        {
            var slot = (DeployableSlot)nextSlot++;
            limits[slot] = getDeployableSameSlotLimit;
            return slot;
        }

        // Limit of a slot for a master; 1 for slots nobody registered.
        internal static int GetLimit(CharacterMaster master, DeployableSlot slot)
        {
            return limits.TryGetValue(slot, out var getLimit) ? getLimit(master, 1) : 1;
        }
    }
}
