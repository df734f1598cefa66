// Stand-in for the engine's UI, UnityEvent and TextMeshPro types: plain, just what the plug-in calls.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// RawImage derives straight from MonoBehaviour here and keeps only a color; in Unity it is a
    /// Graphic that also draws a texture.
    /// </summary>
    public class RawImage : MonoBehaviour
    {
        public Color color = Color.white;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        /// <summary>
        /// A plain field: in TextMeshPro, text is a property whose setter marks the mesh for
        /// rebuilding, which this stub never does.
        /// </summary>
        public string text;
        public TMP_FontAsset font;
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }
}
