/*
 * Wander-based AI state that follows its AI's custom target. On every physics tick it copies that
 * target's position into both the AI's goal and its local navigator, and it sets the look timer to
 * 1. As soon as the AI or the custom target object is missing, it returns to the main state.
 */
using EntityStates.AI.Walker;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using EntityStates;
using RoR2.Skills;
using RoR2.Orbs;
using RoR2.CharacterAI;
using EntityStates.BrotherMonster.Weapon;
namespace Xenologist
{
    class AIFolowProjectileState : Wander
    {
        public override void OnEnter()
        {
            base.OnEnter();
            
        }
        public override void OnExit()
        {
            base.OnExit();
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            this.lookTimer = 1f;
            if (base.ai && ai.customTarget.gameObject)
            {
                this.targetPosition = ai.customTarget.gameObject.transform.position;
                base.ai.SetGoalPosition(targetPosition);
                base.ai.localNavigator.targetPosition = (Vector3)targetPosition;
            }
            else
            {
                outer.SetNextStateToMain();
            }
        }
    }
}
