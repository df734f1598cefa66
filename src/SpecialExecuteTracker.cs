using RoR2;
using System.Linq;
using UnityEngine;

namespace Xenologist
{
    /// <summary>
    /// Keeps the nearest enemy in the aim cone whose health fraction is at or below the perfected
    /// execute threshold, the one Perfect Judgment kills; null when there is none.
    /// </summary>
    class SpecialExecuteTracker : MonoBehaviour
    {
        public HealthComponent target;
        private readonly BullseyeSearch search = new BullseyeSearch();
        private CharacterBody body;
        private InputBankTest inputBank;
        private XenoSampleBehaviour behaviour;

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            inputBank = GetComponent<InputBankTest>();
            behaviour = GetComponent<XenoSampleBehaviour>();
        }

        private void FixedUpdate()
        {
            // The same cone as the scan tracking in XenoSampleBehaviour.
            search.teamMaskFilter = TeamMask.GetUnprotectedTeams(body.teamComponent.teamIndex);
            search.filterByLoS = true;
            search.searchOrigin = inputBank.aimOrigin;
            search.searchDirection = inputBank.aimDirection;
            search.sortMode = BullseyeSearch.SortMode.Distance;
            search.maxDistanceFilter = behaviour.maxTrackingDistance;
            search.maxAngleFilter = behaviour.maxTrackingAngle;
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            HurtBox hurtBox = search.GetResults().FirstOrDefault(x => x.healthComponent.health / x.healthComponent.fullHealth <= Configs.specialPerfectedExecuteThreshold.Value);
            target = hurtBox ? hurtBox.healthComponent : null;
        }
    }
}
