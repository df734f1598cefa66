using RoR2.CharacterAI;
using UnityEngine;

namespace Xenologist
{
    /// <summary>
    /// Put on an enemy's master by the mending boomerang. While the target lives, the master's AI
    /// takes it as its custom target and runs AIFolowProjectileState toward it; once the target is
    /// gone the AI lets go and this component removes itself.
    /// </summary>
    class AIFollowProjectile : MonoBehaviour
    {
        public GameObject target;
        private BaseAI ai;

        private void Start()
        {
            ai = GetComponent<BaseAI>();
        }

        private void FixedUpdate()
        {
            if (target)
            {
                ai.customTarget.gameObject = target;
                if (!(ai.stateMachine.state is AIFolowProjectileState))
                {
                    ai.stateMachine.SetNextState(new AIFolowProjectileState());
                }
                return;
            }
            ai.customTarget.Reset();
            Destroy(this);
        }
    }
}
