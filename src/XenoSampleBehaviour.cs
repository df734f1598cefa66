/*
 * Gives the character a short-range target tracker and a ten-slot ring of collected samples of
 * nine kinds. Slot contents live in a SampleTracker on the character's master, so they outlast
 * this body; Start rebuilds the per-kind counts, chest meshes and crosshair angle from it and
 * grants a special skill when one kind fills all ten slots. On clients, RpcAddSample writes a
 * sample into the next slot and refreshes the dots, meshes, counters and crosshair. It then sends
 * the new counts to the server with CmdUpdateSampleCount, which broadcasts them back through
 * RpcUpdateSampleCount. FixedUpdate retargets at a fixed rate and eases the crosshair toward its
 * angle.
 */
using EntityStates;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using RoR2.Skills;

namespace Xenologist
{
    class XenoSampleBehaviour : NetworkBehaviour
    {

        /// <summary>
        /// Search radius in world units; OnEnable raises it to 50 before any search runs.
        /// </summary>
        public float maxTrackingDistance = 20f;
        public float maxTrackingAngle = 20f;
        /// <summary>
        /// Target searches per second; FixedUpdate searches once every 1 / trackerUpdateFrequency
        /// seconds, so 10 gives one search each 0.1 s.
        /// </summary>
        public float trackerUpdateFrequency = 10f;
        /// <summary>
        /// One search object is reused for every query; SearchForTarget resets each filter before
        /// refreshing, so no setting carries over.
        /// </summary>
        private readonly BullseyeSearch search = new BullseyeSearch();
        public HurtBox trackingTarget;
        public CharacterBody characterBody;
        public TeamComponent teamComponent;
        public InputBankTest inputBank;
        public float trackerUpdateStopwatch;
        public Indicator indicator;

        private CharacterBody body;
        private SkillLocator skillLocator;

        public bool canExecute = true;
        /// <summary>
        /// Holds one count per sample kind, indexed 0 to 8 like dotColor and getSampleMaterial. The
        /// ten slots in tracker.sampleList always add up to these counts once they are rebuilt.
        /// </summary>
        public List<int> sampleCount = new List<int> { 0,0,0,0,0,0,0,0,0 };
        public string sound = "Play_ui_obj_nullWard_activate";
        public TextMeshProUGUI[] sampleCounters;
        /// <summary>
        /// Target angle of the dot ring in degrees. It drops by 36 per sample, so ten samples make
        /// a full turn.
        /// </summary>
        public float crosshairRotation = 0f;
        public RawImage[] dots;
        public GameObject boomerangProjectile;
        public XenoBoomerang boomerangBehaviour;
        /// <summary>
        /// Lives on the master object rather than on the body, so the slots and the drone link
        /// survive when the body is replaced.
        /// </summary>
        public SampleTracker tracker;
        public Transform dotRoot;
        public MeshRenderer[] displaySamples;
        /// <summary>
        /// FixedUpdate multiplies this by -36 to get the lerp factor, giving a positive 21.6 per
        /// second.
        /// </summary>
        public float rotSpeed = -0.6F;

        /// <summary>
        /// Finds the nearest hurt box whose team is unprotected from ours and that is in line of
        /// sight, within maxTrackingDistance and maxTrackingAngle of the aim ray. It leaves
        /// trackingTarget null when nothing qualifies.
        /// </summary>
        private void SearchForTarget(Ray aimRay)
        {
            search.teamMaskFilter = TeamMask.GetUnprotectedTeams(teamComponent.teamIndex);
            search.filterByLoS = true;
            search.searchOrigin = aimRay.origin;
            search.searchDirection = aimRay.direction;
            search.sortMode = BullseyeSearch.SortMode.Distance;
            search.maxDistanceFilter = maxTrackingDistance;
            search.maxAngleFilter = maxTrackingAngle;
            search.RefreshCandidates();
            // Drops our own body, so the character never tracks itself.
            search.FilterOutGameObject(base.gameObject);
            // The results are sorted by distance, so the first entry is the closest candidate.
            this.trackingTarget = search.GetResults().FirstOrDefault<HurtBox>();
        }

        /// <summary>
        /// Receives the slot list and the per-kind counts after each added sample.
        /// </summary>
        public Action<List<int>, List<int>> onSampleUpdated { get; set; }

        public HurtBox target
        {
            get
            {
                // Unity's overloaded truth test turns a destroyed HurtBox into a real null for
                // callers.
                return this.trackingTarget ? this.trackingTarget : null;
            }
        }

        /// <summary>
        /// Maps a sample kind to its colour. Any index outside 0 to 8 falls back to the neutral
        /// colour.
        /// </summary>
        public Color dotColor(int sampleIndex)
        {
            switch (sampleIndex)
            {
                case 0:
                    return MainPlugin.neutralColor;
                case 1:
                    return MainPlugin.blazingColor;
                case 2:
                    return MainPlugin.overloadingColor;
                case 3:
                    return MainPlugin.glacialColor;
                case 4:
                    return MainPlugin.mendingColor;
                case 5:
                    return MainPlugin.malachiteColor;
                case 6:
                    return MainPlugin.celestineColor;
                case 7:
                    return MainPlugin.perfectedColor;
                case 8:
                    return MainPlugin.voidtouchedColor;
            }
            return MainPlugin.neutralColor;
        }

        /// <summary>
        /// Same kind-to-look mapping as dotColor, for mesh materials. Unlisted indices, negatives
        /// included, get the neutral material.
        /// </summary>
        internal static Material getSampleMaterial(int sampleIndex)
        {
            switch (sampleIndex)
            {
                default:
                    return Prefabs.neutral;
                case 1: return Prefabs.blazing;
                case 2: return Prefabs.overloading;
                case 3: return Prefabs.glacial;
                case 4: return Prefabs.mending;
                case 5: return Prefabs.malachite;
                case 6: return Prefabs.celestine;
                case 7: return Prefabs.perfected;
                case 8: return Prefabs.voidtouched;
            }
        }


        /// <summary>
        /// The indicator is made once here; OnEnable and OnDisable only toggle it.
        /// </summary>
        private void Awake()
        {
            indicator = new Indicator(base.gameObject, Prefabs.scanIndicator);
        }
        private void OnEnable()
        {
            maxTrackingDistance = 50f;
            indicator.active = true;
            body = GetComponent<CharacterBody>();
            if (body && body.modelLocator && body.modelLocator.modelTransform)
            {
                ChildLocator childLocator = body.modelLocator.modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    // The chest renderers are indexed by slot in Start and RpcAddSample, so the
                    // chest needs at least one renderer per slot.
                    displaySamples = childLocator.FindChild("Chest").GetComponentsInChildren<MeshRenderer>();
                }
            }

            skillLocator = body.skillLocator;
        }

        private void OnDisable()
        {
            indicator.active = false;
        }

        /// <summary>
        /// Runs after OnEnable, so body is already set when it is read below.
        /// </summary>
        private void Start()
        {

            AkBankManager.LoadBankAsync("char_treeBot");
            AkBankManager.LoadBankAsync("char_Toolbot");
            AkBankManager.LoadBankAsync("char_Merc");
            AkBankManager.LoadBankAsync("char_Mage");
            this.characterBody = GetComponent<CharacterBody>();
            inputBank = GetComponent<InputBankTest>();
            teamComponent = GetComponent<TeamComponent>();
            // Only a body with a master can share a tracker; without one, tracker stays unset and
            // everything below is skipped.
            if (body.masterObject)//host spawns drones per-client
            {
                var existingTracker = body.masterObject.GetComponent<SampleTracker>();
                if (existingTracker)
                {
                    tracker = existingTracker;
                }
                else
                {
                    tracker = body.masterObject.AddComponent<SampleTracker>();
                }
                // Only the server summons, and only when this master has no drone yet, so a
                // respawned body reuses the existing drone.
                if (NetworkServer.active && !tracker.droneMaster)
                {
                    MasterSummon summon = new MasterSummon();
                    summon.masterPrefab = Prefabs.droneMaster;
                    summon.position = base.transform.position + base.transform.forward * 3f;
                    summon.rotation = Util.QuaternionSafeLookRotation(base.transform.forward);
                    summon.summonerBodyObject = base.gameObject;
                    summon.ignoreTeamMemberLimit = true;
                    tracker.droneMaster = summon.Perform();
                    // The Deployable is registered with the master, and undeploying it calls
                    // TrueKill on the drone master, which removes the drone with it.
                    Deployable deployable = tracker.droneMaster.gameObject.AddComponent<Deployable>();
                    deployable.onUndeploy = new UnityEngine.Events.UnityEvent();
                    deployable.onUndeploy.AddListener(tracker.droneMaster.TrueKill);
                    characterBody.master.AddDeployable(deployable, Prefabs.drone);
                }
            }
            if (tracker)
            {
                // A zero angle is treated as unset, so the ring keeps its default pose until a
                // sample has been added.
                if (tracker.crosshairRotation != 0)
                {
                     crosshairRotation = tracker.crosshairRotation;
                    if (dotRoot)
                    {
                        dotRoot.transform.localRotation = Quaternion.Euler(0, 0, crosshairRotation);
                    }
                }
                // sampleCount starts at all zeros, so one increment per slot yields the per-kind
                // totals. For example, seven slots of kind 1 and three of kind 0 give
                // sampleCount[1] = 7 and sampleCount[0] = 3.
                for (int i = 0; i < tracker.sampleList.Count; i++)
                {
                    var x = tracker.sampleList[i];
                    sampleCount[x]++;
                }
                // Shares this list object with the tracker, so later in-place edits show up on
                // both.
                tracker.sampleCount = sampleCount;
                // The drone state machine is looked up on this body by its custom name "Drone" and
                // handed to the drone behaviour if it has none.
                if (tracker.droneBehaviour && !tracker.droneBehaviour.machine)
                {
                    tracker.droneBehaviour.machine = Array.Find(base.GetComponents<EntityStateMachine>(), x => x.customName == "Drone");
                }
                tracker.body = body;
                for (int i = 0; i < tracker.sampleList.Count; i++)
                {
                    var x = tracker.sampleList[i];
                    displaySamples[i].material = getSampleMaterial(x);
                }
                foreach (var i in tracker.sampleList)
                {
                    var count = sampleCount[i];
                    var skillDef = SpecialPickerState.indexSkillDef(i);
                    // A count of exactly 10 means every slot holds this kind; only then is the
                    // special skill replaced with that kind's skill.
                    if (count == 10)
                    {
                        body.skillLocator.special.SetSkillOverride(gameObject, skillDef, GenericSkill.SkillOverridePriority.Replacement);
                    }
                }
            } 
        }

        public int GetSampleCount(int sampleIndex)
        {
            return sampleCount[sampleIndex];
        }

        [Command]
        public void CmdAddEliteBuff(int buffIndex)
        {
            // Indices outside 0 to BuffCatalog.buffCount - 1 are ignored rather than passed to the
            // body.
            if (!IsValidBuffIndex(buffIndex))
            {
                return;
            }
            body.AddBuff((BuffIndex)buffIndex);
        }

        [Command]
        public void CmdRemoveEliteBuff(int buffIndex)
        {
            if (!IsValidBuffIndex(buffIndex))
            {
                return;
            }
            body.RemoveBuff((BuffIndex)buffIndex);
        }

        // What the network weaver adds for the two commands above: on the server the command runs at
        // once; a client sends it through the command channel to the server's copy of this behaviour.
        private static int kCmdCmdAddEliteBuff = 1331447187;
        private static int kCmdCmdRemoveEliteBuff = -1180217545;

        static XenoSampleBehaviour()
        {
            NetworkBehaviour.RegisterCommandDelegate(typeof(XenoSampleBehaviour), kCmdCmdAddEliteBuff, InvokeCmdCmdAddEliteBuff);
            NetworkBehaviour.RegisterCommandDelegate(typeof(XenoSampleBehaviour), kCmdCmdRemoveEliteBuff, InvokeCmdCmdRemoveEliteBuff);
        }

        protected static void InvokeCmdCmdAddEliteBuff(NetworkBehaviour obj, NetworkReader reader)
        {
            ((XenoSampleBehaviour)obj).CmdAddEliteBuff((int)reader.ReadPackedUInt32());
        }

        protected static void InvokeCmdCmdRemoveEliteBuff(NetworkBehaviour obj, NetworkReader reader)
        {
            ((XenoSampleBehaviour)obj).CmdRemoveEliteBuff((int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Public entry point: on the server the command runs locally; anywhere else it is
        /// serialized and sent.
        /// </summary>
        public void CallCmdAddEliteBuff(int buffIndex)
        {
            if (isServer)
            {
                CmdAddEliteBuff(buffIndex);
                return;
            }
            SendCommandInternal(CommandWriter(kCmdCmdAddEliteBuff, buffIndex), 0, "CmdAddEliteBuff");
        }

        public void CallCmdRemoveEliteBuff(int buffIndex)
        {
            if (isServer)
            {
                CmdRemoveEliteBuff(buffIndex);
                return;
            }
            SendCommandInternal(CommandWriter(kCmdCmdRemoveEliteBuff, buffIndex), 0, "CmdRemoveEliteBuff");
        }

        /// <summary>
        /// Writes two short header values, the command hash, this object's netId and the buff index
        /// as a packed unsigned int. The Invoke handlers read the index back the same way.
        /// </summary>
        private NetworkWriter CommandWriter(int cmdHash, int buffIndex)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)5);
            writer.WritePackedUInt32((uint)cmdHash);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            writer.WritePackedUInt32((uint)buffIndex);
            return writer;
        }

        /// <summary>
        /// Accepts only indices that exist in the buff catalog.
        /// </summary>
        private static bool IsValidBuffIndex(int buffIndex)
        {
            return buffIndex >= 0 && buffIndex < BuffCatalog.buffCount;
        }

        /// <summary>
        /// Runs on every client. Each client advances the shared slot cursor and recomputes the
        /// counts from the whole ring, rather than adjusting one count.
        /// </summary>
        [ClientRpc]
        public void RpcAddSample(int sampleIndex)
        {
            // Returns before touching anything if the tracker or any UI or count collection is
            // missing or empty.
            if (!tracker || tracker.sampleList.IsNullOrEmpty() || dots.IsNullOrEmpty() || displaySamples.IsNullOrEmpty() || sampleCount.IsNullOrEmpty() || tracker.sampleCount.IsNullOrEmpty() || sampleCounters.IsNullOrEmpty())
            {
                return;
            }
            // Advances the cursor around ten slots, 0 through 9. From 9 it wraps to 0, so the
            // newest sample overwrites the oldest.
            if (tracker.currentSampleIndex != 9)
            {
                tracker.currentSampleIndex++;
            }
            else
            {
                tracker.currentSampleIndex = 0;
            }
            // The new sample replaces whatever kind was in this slot, which is why the counts are
            // rebuilt from scratch below.
            tracker.sampleList[tracker.currentSampleIndex] = sampleIndex;
            if (dots != null && dots.Length > 0 && dots[tracker.currentSampleIndex])
            {
                dots[tracker.currentSampleIndex].color = dotColor(sampleIndex);
            }
            if (displaySamples != null && displaySamples.Length > 0 && displaySamples[tracker.currentSampleIndex])
            {
                displaySamples[tracker.currentSampleIndex].material = getSampleMaterial(sampleIndex);
            }
            for (int i = 0; i < sampleCount.Count; i++)
            {
                sampleCount[i] = 0;
            }
            foreach (var i in tracker.sampleList)
            {
                sampleCount[i]++;
            }
            tracker.sampleCount = sampleCount;
            // Sends the fresh counts to the server, which rebroadcasts them to all clients.
            CmdUpdateSampleCount(sampleCount.ToArray());
            for (int i = 0; i < sampleCounters.Length; i++)
            {
                var sampleCounter = sampleCounters[i];
                var count = sampleCount[i];
                sampleCounter.text = count > 0 ? "x" + count : "";
            }
            // Turns the ring one slot (36 degrees) per sample; FixedUpdate eases toward the new
            // angle, and the tracker keeps it for the next body's Start.
            crosshairRotation += -36f;
            tracker.crosshairRotation = crosshairRotation;
            onSampleUpdated?.Invoke(tracker.sampleList, sampleCount);
        }

        [Command]
        public void CmdUpdateSampleCount(int[] s)
        {
            RpcUpdateSampleCount(s);
        }

        /// <summary>
        /// Replaces the local counts with the server's broadcast and points the tracker at the same
        /// list.
        /// </summary>
        [ClientRpc]
        public void RpcUpdateSampleCount(int[] s)
        {
            var list = s.ToList();
            if (sampleCount == list) return;
            sampleCount = list;
            tracker.sampleCount = sampleCount;
        }

        private void FixedUpdate()
        {
            this.trackerUpdateStopwatch += Time.fixedDeltaTime;
            // Subtracting the period instead of zeroing keeps the average search rate steady when
            // a step overshoots.
            if (this.trackerUpdateStopwatch >= 1f / trackerUpdateFrequency)
            {
                this.trackerUpdateStopwatch -= 1f / trackerUpdateFrequency;

                Ray aimRay = new Ray(this.inputBank.aimOrigin, this.inputBank.aimDirection);

                this.SearchForTarget(aimRay);
                this.indicator.targetTransform = trackingTarget ? this.trackingTarget.transform : null;
            }
            if (body && body.skillLocator && body.skillLocator.utility)
            {
                // The indicator is shown only while the utility skill can execute.
                indicator.active = body.skillLocator.utility.CanExecute();
            }
            if (dotRoot)
            {
                // With a 0.02 s fixed step the factor is 21.6 × 0.02 = 0.432, so each step covers
                // about 43% of the remaining angle.
                dotRoot.transform.localRotation = Quaternion.Lerp(dotRoot.transform.localRotation, Quaternion.Euler(0, 0, crosshairRotation), rotSpeed * -36f * Time.fixedDeltaTime);
            }
        }

        /// <summary>
        /// Binds the HUD counters, matching counter i to sample kind i. It needs tracker to be set,
        /// because each counter is filled from the current slot list.
        /// </summary>
        public void SetPanel(GameObject samplePanel)
        {
            this.sampleCounters = samplePanel.GetComponentsInChildren<TextMeshProUGUI>();
            for (int i = 0; i < this.sampleCounters.Length; i++)
            {
                TextMeshProUGUI sampleCounter = this.sampleCounters[i];
                // Counts the slots holding kind i; zero shows an empty label instead of "x0".
                int count = tracker.sampleList.Count(x => x == i);
                sampleCounter.text = count > 0 ? "x" + count.ToString() : "";
            }
        }
    }
}
