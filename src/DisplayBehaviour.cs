using RoR2;
using UnityEngine;

namespace Xenologist
{
    /// <summary>
    /// On the lobby model: gives each of the model's renderers its default material.
    /// </summary>
    class DisplayBehaviour : MonoBehaviour
    {
        public CharacterModel model;

        private void Start()
        {
            foreach (CharacterModel.RendererInfo info in model.baseRendererInfos)
            {
                info.renderer.material = info.defaultMaterial;
            }
        }
    }
}
