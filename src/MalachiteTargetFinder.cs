using RoR2;
using RoR2.Projectile;
using System.Linq;
using UnityEngine;

namespace Xenologist
{
    /// <summary>
    /// Sits disabled on the syringe until SyringeBehaviour enables it with the malachite count. While
    /// enabled it steers the syringe, through the ProjectileSteerTowardTarget beside it, at the
    /// nearest body other than its owner, enemy or ally. Each sample adds reach and turn speed.
    /// </summary>
    class MalachiteTargetFinder : MonoBehaviour
    {
        public int count;
        private readonly BullseyeSearch search = new BullseyeSearch();
        private ProjectileController controller;
        private ProjectileTargetComponent targetComponent;
        private ProjectileSteerTowardTarget steer;

        private void Start()
        {
            controller = GetComponent<ProjectileController>();
            steer = GetComponent<ProjectileSteerTowardTarget>();
            targetComponent = GetComponent<ProjectileTargetComponent>();
            if (!targetComponent)
            {
                targetComponent = gameObject.AddComponent<ProjectileTargetComponent>();
            }
        }

        private void FixedUpdate()
        {
            search.searchOrigin = transform.position;
            search.searchDirection = Vector3.zero;
            search.teamMaskFilter = TeamMask.allButNeutral;
            search.filterByLoS = false;
            search.sortMode = BullseyeSearch.SortMode.Distance;
            search.maxDistanceFilter = 10f * count;
            search.RefreshCandidates();
            search.FilterOutGameObject(controller.owner);
            HurtBox hurtBox = search.GetResults().FirstOrDefault();
            targetComponent.target = hurtBox ? hurtBox.transform : null;
            steer.rotationSpeed = 90f * count;
        }
    }
}
