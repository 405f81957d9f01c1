/**
 * AssemblyLoader: load a downloaded assembly assetbundle's main asset bytes as an assembly.
**/
using System.Reflection;
using UnityEngine;

namespace Civil
{
    public class AssemblyLoader
    {
        public void LoadAssembly(AssetBundle ab)
        {
            TextAsset assemblyAsset = ab.mainAsset as TextAsset;
            Assembly assembly = Assembly.Load(assemblyAsset.bytes);
            Debug.Log(" AssemblyLoader: loaded " + assembly.GetName().Name + ".");
        }
    }
}
