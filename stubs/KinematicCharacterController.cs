// Stand-in for the character controller's motor: plain, just what the plug-in calls.
using RoR2;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor
    {
        private readonly CharacterMotor owner;

        internal KinematicCharacterMotor(CharacterMotor owner)
        {
            this.owner = owner;
        }

        public void ForceUnground()
        {
            owner.isGrounded = false;
        }
    }
}
