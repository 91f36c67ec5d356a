// Stand-in for the Addressables package's AssetReference (UnityEngine.AddressableAssets); written for
// this project, not Unity's code. The scripts only declare fields of it (nothing is loaded through it).
using System;

namespace UnityEngine.AddressableAssets
{
    /// <summary>A reference to an addressable asset, as a serialized field holds it.</summary>
    [Serializable]
    public class AssetReference
    {
    }
}
