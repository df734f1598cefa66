/*
 * Body main state that only forwards entry and each physics tick to GenericCharacterMain.
 */
using EntityStates;
using UnityEngine;
namespace Xenologist
{
    class CharacterMain : GenericCharacterMain
    {
        public override void OnEnter()
        {
            base.OnEnter();
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }
    }
}
