// Stand-in for the game's skills (defs, families, slots, locator): plain, just what the plug-in calls.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public int baseMaxStock = 1;
        public float baseRechargeInterval = 1f;
        public bool beginSkillCooldownOnSkillEnd;
        public bool canceledFromSprinting;
        public bool fullRestockOnAssign = true;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public bool isCombatSkill = true;
        public bool mustKeyPress;
        public bool cancelSprintingOnActivation = true;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public Sprite icon;
        public string skillDescriptionToken;
        public string skillName;
        public string skillNameToken;
        public string[] keywordTokens;

        public class BaseSkillInstanceData
        {
        }

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;

        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(skillSlot.gameObject, activationStateMachineName);
            return skillSlot.stock >= requiredStock && machine && machine.CanInterruptState(interruptPriority);
        }

        public virtual void OnExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(skillSlot.gameObject, activationStateMachineName);
            EntityState state = activationState.Instantiate();
            if (state is BaseSkillState skillState)
            {
                skillState.activatorSkillSlot = skillSlot;
            }
            if (machine && state != null)
            {
                machine.SetNextState(state);
            }
            skillSlot.stock = Math.Max(0, skillSlot.stock - stockToConsume);
            CharacterBody body = skillSlot.GetComponent<CharacterBody>();
            if (cancelSprintingOnActivation && body)
            {
                body.isSprinting = false;
            }
        }
    }

    public class SkillFamily : ScriptableObject
    {
        public Variant[] variants = Array.Empty<Variant>();

        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }
    }
}

namespace RoR2
{
    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority
        {
            Default,
            Loadout,
            Upgrade,
            Contextual,
            Replacement,
            Network
        }

        [SerializeField]
        private SkillFamily _skillFamily;

        private SkillDef baseSkillDef;
        private SkillDef assignedDef;
        private SkillDef.BaseSkillInstanceData instanceData;
        private readonly List<(object source, SkillDef def, SkillOverridePriority priority)> overrides = new List<(object, SkillDef, SkillOverridePriority)>();
        private int stockValue;
        private float rechargeStopwatch;

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef baseSkill => baseSkillDef;

        // The highest override (the latest among equals), else the family's first variant.
        public SkillDef skillDef
        {
            get
            {
                Refresh();
                return assignedDef;
            }
        }

        public SkillDef.BaseSkillInstanceData skillInstanceData
        {
            get
            {
                Refresh();
                return instanceData;
            }
        }

        public int stock
        {
            get => stockValue;
            set => stockValue = value;
        }

        public int maxStock => assignedDef ? assignedDef.baseMaxStock : 0;
        public float cooldownRemaining => assignedDef && stockValue < maxStock ? Mathf.Max(0f, assignedDef.baseRechargeInterval - rechargeStopwatch) : 0f;

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            if (overrides.FindIndex(o => Equals(o.source, source) && o.def == skillDef && o.priority == priority) < 0)
            {
                overrides.Add((source, skillDef, priority));
            }
            Refresh();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.RemoveAll(o => Equals(o.source, source) && o.def == skillDef && o.priority == priority);
            Refresh();
        }

        public bool HasSkillOverrideOfPriority(SkillOverridePriority priority) => overrides.Exists(o => o.priority == priority);

        public void RunRecharge(float dt)
        {
            SkillDef def = skillDef;
            if (!def || stockValue >= maxStock)
            {
                return;
            }
            rechargeStopwatch += dt;
            if (def.baseRechargeInterval <= 0f)
            {
                stockValue = maxStock;
                rechargeStopwatch = 0f;
                return;
            }
            while (stockValue < maxStock && rechargeStopwatch >= def.baseRechargeInterval && def.rechargeStock > 0)
            {
                rechargeStopwatch -= def.baseRechargeInterval;
                stockValue = Math.Min(maxStock, stockValue + def.rechargeStock);
            }
            if (stockValue >= maxStock)
            {
                rechargeStopwatch = 0f;
            }
        }

        public bool IsReady()
        {
            SkillDef def = skillDef;
            return def && def.IsReady(this);
        }

        public bool CanExecute()
        {
            SkillDef def = skillDef;
            return def && def.CanExecute(this);
        }

        public bool ExecuteIfReady()
        {
            if (!CanExecute())
            {
                return false;
            }
            skillDef.OnExecute(this);
            return true;
        }

        // A fresh slot starts with its full stock.
        private void Awake()
        {
            Refresh();
            stockValue = maxStock;
        }

        private void FixedUpdate()
        {
            RunRecharge(Time.fixedDeltaTime);
        }

        // Resolves the base def from the family and assigns the current def when it changed.
        private void Refresh()
        {
            if (!baseSkillDef && _skillFamily && _skillFamily.variants != null && _skillFamily.variants.Length > 0)
            {
                baseSkillDef = _skillFamily.variants[0].skillDef;
            }
            SkillDef wanted = baseSkillDef;
            bool overridden = false;
            SkillOverridePriority best = SkillOverridePriority.Default;
            foreach (var o in overrides)
            {
                if (o.def && (!overridden || o.priority >= best))
                {
                    wanted = o.def;
                    best = o.priority;
                    overridden = true;
                }
            }
            if (wanted == assignedDef)
            {
                return;
            }
            assignedDef = wanted;
            instanceData = wanted ? wanted.OnAssigned(this) : null;
            if (!wanted)
            {
                return;
            }
            if (wanted.fullRestockOnAssign)
            {
                stockValue = wanted.baseMaxStock;
                rechargeStopwatch = 0f;
            }
            else
            {
                stockValue = Math.Min(stockValue, wanted.baseMaxStock);
            }
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public Sprite icon;
        }

        /// <summary>
        /// Unlike the game's SkillLocator, which stores this array once, the stub calls
        /// GetComponents on every read, so each read returns a new array holding whatever
        /// GenericSkill components the object has at that moment.
        /// </summary>
        public GenericSkill[] allSkills => GetComponents<GenericSkill>();
    }

    public class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public readonly bool isFolder;
            public readonly Node parent;

            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name;
                this.isFolder = isFolder;
                this.parent = parent;
            }
        }
    }
}
