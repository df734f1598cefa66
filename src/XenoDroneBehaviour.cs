/*
 * Binds a drone minion to its owner when its master starts. If the master has an owning master, it
 * turns on god mode and registers the master, this behaviour and the AI with the owner's
 * SampleTracker. It also caches the owner's body, that body's "Drone" state machine and this
 * master's "HoverEnemies" skill driver. Without an owning master, nothing is set.
 */
using RoR2;
using RoR2.CharacterAI;
using System.Runtime.Serialization.Formatters;
using UnityEngine;

namespace Xenologist {
    internal class XenoDroneBehaviour : MonoBehaviour {
        public GameObject ownerBodyObject;
        public CharacterMaster ownerMaster;
        public EntityStateMachine machine;
        public BaseAI ai;
        public CharacterMaster master;
        public SampleTracker tracker;
        public AISkillDriver hover;

        public float collectedDamage = 0f;

        private void Start() {
            ai = GetComponent<BaseAI>();
            master = GetComponent<CharacterMaster>();
            if (master && master.minionOwnership && master.minionOwnership.ownerMaster) {
                //toggle invincibility
                master.ToggleGod();

                tracker = master.minionOwnership.ownerMaster.GetComponent<SampleTracker>();
                if (tracker) {
                    tracker.droneMaster = master;
                    tracker.droneBehaviour = this;
                    tracker.droneAI = ai;
                }

                ownerBodyObject = master.minionOwnership.ownerMaster.GetBodyObject();
                ownerMaster = master.minionOwnership.ownerMaster;

                // ownerBodyObject must exist at this point. Array.Find leaves machine or hover
                // null when no name matches.
                EntityStateMachine[] machines = ownerBodyObject.GetComponents<EntityStateMachine>();
                machine = System.Array.Find(machines, x => x.customName == "Drone");
                AISkillDriver[] drivers = base.GetComponents<AISkillDriver>();
                hover = System.Array.Find(drivers, x => x.customName == "HoverEnemies");
            }
        }
    }
}
