/*
 * An idle special-slot state keeps the special skill and the elite buffs in step with the sample
 * counts kept by XenoSampleBehaviour. A count of 10 means a sample type is full. A full type gets
 * its elite buff and becomes the special skill through a Replacement-priority override. On entry
 * the state rebuilds the buff table and handles a full neutral sample. The authority then listens
 * to sample updates until exit. Buff changes from the authority go through commands on the
 * behaviour, because only the server adds buffs directly.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Orbs;
using RoR2.Skills;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using static RoR2.DotController;

namespace Xenologist
{
    class SpecialPickerState : Idle
    {
        /// <summary>
        /// One special skill per sample type. indexSkillDef maps indices 0–8 to them in this order,
        /// and eliteBuffs must follow the same order.
        /// </summary>
        public static SkillDef neutral, blazing, overloading, glacial, mending, malachite, celestine, perfected, voidtouched;
        public static BuffDef[] eliteBuffs;
        XenoSampleBehaviour behaviour;

        /// <summary>
        /// An out-of-range index such as 9 or -1 falls back to the neutral skill.
        /// </summary>
        public static SkillDef indexSkillDef(int index)
        {
            return index switch
            {
                0 => neutral,
                1 => blazing,
                2 => overloading,
                3 => glacial,
                4 => mending,
                5 => malachite,
                6 => celestine,
                7 => perfected,
                8 => voidtouched,
                _ => neutral
            };
        }
        public override void OnEnter()
        {
            base.OnEnter();
            // Position i here pairs with skill i from indexSkillDef, so the two orders must match.
            // The handler below indexes this array by sample index.
            eliteBuffs = new BuffDef[]
            {
                Prefabs.neutralSampleBuff,
                RoR2Content.Buffs.AffixRed,
                RoR2Content.Buffs.AffixBlue,
                RoR2Content.Buffs.AffixWhite,
                DLC1Content.Buffs.EliteEarth,
                RoR2Content.Buffs.AffixPoison,
                RoR2Content.Buffs.AffixHaunted,
                RoR2Content.Buffs.AffixLunar,
                DLC1Content.Buffs.EliteVoid
            };
            behaviour = GetComponent<XenoSampleBehaviour>();
            // The buff is added directly only on the server. The override below runs on every
            // instance that enters.
            if (behaviour.GetSampleCount(0) == 10 && NetworkServer.active)
            {
                characterBody.AddBuff(eliteBuffs[0]);
            }
            // Only the authority subscribes. OnExit removes the subscription under the same check,
            // so the handler never lingers after the state ends.
            if (isAuthority)
                behaviour.onSampleUpdated += OnSampleUpdated;
            // The neutral skill becomes the special only when no Replacement override is set yet,
            // so an existing elite special is kept.
            if (!skillLocator.special.HasSkillOverrideOfPriority(GenericSkill.SkillOverridePriority.Replacement) && behaviour.GetSampleCount(0) == 10)
                skillLocator.special.SetSkillOverride(gameObject, neutral, GenericSkill.SkillOverridePriority.Replacement);
        }

        public override void OnExit()
        {
            if (isAuthority)
                behaviour.onSampleUpdated -= OnSampleUpdated;
            base.OnExit();
        }

        /// <summary>
        /// samples lists the sample indices to check, and sampleCount is indexed by sample index. A
        /// full sample makes sure its buff is present and replaces any other Replacement override
        /// with its own skill. A sample below 10 removes its buff and override only if its skill is
        /// the current special. For example, if samples is [1], sampleCount[1] is 10 and the
        /// special is neutral, then neutral is unset and blazing is set.
        /// </summary>
        void OnSampleUpdated(List<int> samples, List<int> sampleCount)
        {
            // hasOverride is read once, before the loop.
            bool hasOverride = skillLocator.special.HasSkillOverrideOfPriority(GenericSkill.SkillOverridePriority.Replacement);

            for (int i = 0; i < samples.Count; i++)
            {
                int ind = samples[i];
                int count = sampleCount[ind];
                SkillDef current = indexSkillDef(ind);
                if (count == 10)
                {
                    if (!characterBody.HasBuff(eliteBuffs[ind]))
                        behaviour.CallCmdAddEliteBuff((int)eliteBuffs[ind].buffIndex);
                    if (hasOverride)
                    {
                        if (skillLocator.special.skillDef != current)
                        {
                            skillLocator.special.UnsetSkillOverride(gameObject, skillLocator.special.skillDef, GenericSkill.SkillOverridePriority.Replacement);
                            skillLocator.special.SetSkillOverride(gameObject, current, GenericSkill.SkillOverridePriority.Replacement);
                        }
                    }
                    else
                        skillLocator.special.SetSkillOverride(gameObject, current, GenericSkill.SkillOverridePriority.Replacement);
                    continue;
                }
                // Below full, nothing happens unless this sample's skill is the one currently
                // overriding the special.
                if (!hasOverride || skillLocator.special.skillDef != current) continue;

                if (characterBody.HasBuff(eliteBuffs[ind]))
                    behaviour.CallCmdRemoveEliteBuff((int)eliteBuffs[ind].buffIndex);
                skillLocator.special.UnsetSkillOverride(gameObject, current, GenericSkill.SkillOverridePriority.Replacement);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
