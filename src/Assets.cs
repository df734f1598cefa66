using System.Reflection;
using UnityEngine;

namespace Xenologist
{
    /// <summary>
    /// The plug-in's own asset bundle, shipped inside the assembly as an embedded resource. It is
    /// loaded once, before anything asks it for an asset.
    /// </summary>
    class Assets
    {
        internal static AssetBundle MainAssetBundle;

        internal static void PopulateAssets()
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Xenologist.xenologist.bundle"))
            {
                MainAssetBundle = AssetBundle.LoadFromStream(stream);
            }
        }
    }
}
