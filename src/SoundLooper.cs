using RoR2;
using UnityEngine;

namespace Xenologist
{
    /// <summary>
    /// Plays startSound once and loopSound for as long as the object lives, and stops the loop when
    /// it goes.
    /// </summary>
    class SoundLooper : MonoBehaviour
    {
        public string startSound;
        public string loopSound;
        private uint loopID;

        private void Start()
        {
            // The drone only sets a loop sound.
            if (!string.IsNullOrEmpty(startSound))
            {
                Util.PlaySound(startSound, gameObject);
            }
            loopID = Util.PlaySound(loopSound, gameObject);
        }

        private void OnDestroy()
        {
            AkSoundEngine.StopPlayingID(loopID);
        }
    }
}
