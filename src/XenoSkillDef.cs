/*
 * A skill definition that adds a sample-based gate to both CanExecute and IsReady. OnAssigned
 * caches the slot's sample behaviour, execute tracker and health component in per-slot data, which
 * IsExecutable reads back. Every skill needs the behaviour's canExecute. The utility skill,
 * recognised by its name token, also needs a tracking target. The perfected special has its own
 * rule.
 */
using EntityStates;
using JetBrains.Annotations;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.UI;
namespace Xenologist
{
    class XenoSkillDef : RoR2.Skills.SkillDef
    {
        public override SkillDef.BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
        {
            return new InstanceData
            {
                behaviour = skillSlot.GetComponent<XenoSampleBehaviour>(),
                tracker = skillSlot.GetComponent<SpecialExecuteTracker>(),
                health = skillSlot.GetComponent<HealthComponent>()
            };
        }
        internal static bool IsExecutable([NotNull] GenericSkill skillSlot)
        {
            var behaviour = ((InstanceData)skillSlot.skillInstanceData).behaviour;
            var tracker = ((InstanceData)skillSlot.skillInstanceData).tracker;
            var he = ((InstanceData)skillSlot.skillInstanceData).health;
            if (skillSlot.skillDef == SpecialPickerState.perfected)
            {
                // && binds tighter than ||, so this reads (canExecute and a target) or low health.
                // If the threshold were 0.25, health of 20 out of 100 gives 0.2, and the skill is
                // executable even without canExecute or a target.
                return behaviour.canExecute && tracker.target || (he.health / he.fullHealth) <= Configs.specialPerfectedExecuteThreshold.Value;
            }
            else if(skillSlot.skillDef.skillNameToken == "XENO_UTILITY_NAME")
            {
                return behaviour.canExecute && behaviour.trackingTarget;
            }
            return behaviour.canExecute;
        }
        public override bool CanExecute([NotNull] GenericSkill skillSlot)
        {
            return IsExecutable(skillSlot) && base.CanExecute(skillSlot);
        }
        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            // Unlike CanExecute, this checks the base readiness first, so the sample gate runs
            // only when the base check passes.
            return base.IsReady(skillSlot) && IsExecutable(skillSlot);
        }
        /// <summary>
        /// Per-slot cache, filled when the skill is assigned, so the checks avoid component lookups
        /// on every call.
        /// </summary>
        class InstanceData : BaseSkillInstanceData
        {
            public XenoSampleBehaviour behaviour;
            public SpecialExecuteTracker tracker;
            public HealthComponent health;
        }
    }
}
