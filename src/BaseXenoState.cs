/*
 * Shared base for the skill states: on entry it starts a two-second aim mode, caches the animator,
 * sample behaviour and execute tracker, and copies the count of each of nine sample kinds into
 * sampleCounts.
 */
using EntityStates;
using UnityEngine;
namespace Xenologist
{
	internal class BaseXenoState : BaseSkillState
	{
		public XenoSampleBehaviour behaviour;
		public SpecialExecuteTracker tracker;
		public Animator animator;
		public int[] sampleCounts = new int[9];
        public override void OnEnter()
        {
            base.OnEnter();
			StartAimMode(2, false);
			animator = GetModelAnimator();
			behaviour = GetComponent<XenoSampleBehaviour>();
			tracker = GetComponent<SpecialExecuteTracker>();
			for (int i = 0; i < sampleCounts.Length; i++)
			{
				sampleCounts[i] = behaviour.GetSampleCount(i);
            }
        }
    }
}
