// Stand-in for the game's masters (spawning bodies, minions, deployables, inventory): plain, just what the plug-in calls.
using System.Collections.Generic;
using R2API;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>
    /// Masters here keep one body, a team, a god flag, per-slot deployable lists trimmed to R2API's
    /// limit and an inventory, and a summon spawns its master and body at once.
    /// </summary>
    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex;

        private GameObject bodyInstanceObject;
        private readonly Dictionary<DeployableSlot, List<Deployable>> deployables = new Dictionary<DeployableSlot, List<Deployable>>();

        public bool godMode { get; private set; }

        public MinionOwnership minionOwnership => GetComponent<MinionOwnership>();
        public Inventory inventory => GetComponent<Inventory>();

        private void Awake()
        {
            if (!GetComponent<Inventory>())
            {
                gameObject.AddComponent<Inventory>();
            }
        }

        public GameObject GetBodyObject()
        {
            return bodyInstanceObject ? bodyInstanceObject : null;
        }

        public CharacterBody GetBody()
        {
            var bodyObject = GetBodyObject();
            return bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
        }

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab)
            {
                return null;
            }
            var bodyObject = Instantiate(bodyPrefab, position, rotation);
            var body = bodyObject.GetComponent<CharacterBody>();
            if (body)
            {
                body.master = this;
            }
            var team = bodyObject.GetComponent<TeamComponent>();
            if (team)
            {
                team.teamIndex = teamIndex;
            }
            bodyInstanceObject = bodyObject;
            NetworkServer.Spawn(bodyObject);
            if (body)
            {
                body.RecalculateStats();
            }
            return body;
        }

        public void ToggleGod()
        {
            godMode = !godMode;
        }

        public void TrueKill()
        {
            var bodyObject = GetBodyObject();
            if (bodyObject)
            {
                var health = bodyObject.GetComponent<HealthComponent>();
                if (health)
                {
                    health.Suicide();
                }
                Destroy(bodyObject);
            }
            bodyInstanceObject = null;
        }

        public void AddDeployable(Deployable deployable, DeployableSlot slot)
        {
            if (!deployables.TryGetValue(slot, out var list))
            {
                list = new List<Deployable>();
                deployables[slot] = list;
            }
            list.RemoveAll(d => !d);
            list.Add(deployable);
            int limit = DeployableAPI.GetLimit(this, slot);
            while (list.Count > limit)
            {
                var oldest = list[0];
                list.RemoveAt(0);
                if (oldest.onUndeploy != null)
                {
                    oldest.onUndeploy.Invoke();
                }
            }
        }

    }

    public class MinionOwnership : MonoBehaviour
    {
        public CharacterMaster ownerMaster { get; internal set; }
    }

    public class MasterSummon
    {
        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject summonerBodyObject;
        /// <summary>
        /// Nothing reads this flag, so a summon here is never refused for a full team; the game's
        /// MasterSummon declines when the team is at its member limit unless the flag is set.
        /// </summary>
        public bool ignoreTeamMemberLimit;

        public CharacterMaster Perform()
        {
            if (!masterPrefab)
            {
                return null;
            }
            var masterObject = Object.Instantiate(masterPrefab, position, rotation);
            var master = masterObject.GetComponent<CharacterMaster>();
            if (!master)
            {
                Object.Destroy(masterObject);
                return null;
            }
            var summoner = summonerBodyObject ? summonerBodyObject.GetComponent<CharacterBody>() : null;
            if (summoner)
            {
                master.teamIndex = TeamComponent.GetObjectTeam(summonerBodyObject);
                var ownership = masterObject.GetComponent<MinionOwnership>();
                if (!ownership)
                {
                    ownership = masterObject.AddComponent<MinionOwnership>();
                }
                ownership.ownerMaster = summoner.master;
            }
            NetworkServer.Spawn(masterObject);
            master.SpawnBody(position, rotation);
            return master;
        }
    }

    public class Deployable : MonoBehaviour
    {
        public UnityEngine.Events.UnityEvent onUndeploy;
    }

    // No named values: R2API hands out new slots by number.
    public enum DeployableSlot
    {
    }

    public class Inventory : MonoBehaviour
    {
        public EquipmentIndex currentEquipmentIndex { get; private set; } = EquipmentIndex.None;

        public void SetEquipmentIndex(EquipmentIndex equipmentIndex)
        {
            currentEquipmentIndex = equipmentIndex;
        }
    }
}
