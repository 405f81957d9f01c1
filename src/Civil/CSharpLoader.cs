/**
 * CSharpLoader: download the game's assemblies (LauncherConst.CSharpDLLArray) in memory and load them in the array's order.
**/
using System.Collections.Generic;
using UnityEngine;

namespace Civil
{
    /// <summary>
    /// When LauncherConst.CSharpBundleMode is on, Start pairs each name in CSharpDLLArray with an
    /// in-memory AssetbundleDownloader on this object and an AssemblyLoader. Update then walks that
    /// list in order and loads each assembly whose download succeeded. _loadedCount is the cursor
    /// kept across frames, so each entry is handled once and no assembly loads before an earlier
    /// one is settled. IsFinishedAll turns true once the cursor passes the end, or at once when
    /// bundle mode is off.
    /// </summary>
    public class CSharpLoader : MonoBehaviour
    {
        private FirstUpdateControl _firstUpdateCtrl = null;
        private List<AssemblyAssetbundle> _assemblyABList = new List<AssemblyAssetbundle>();
        private int _loadedCount = 0;
        private bool _finishedAll = false;

        #region properties
        public FirstUpdateControl FirstUpdateCtrl
        {
            set { _firstUpdateCtrl = value; }
        }

        public bool IsFinishedAll
        {
            get { return _finishedAll; }
        }
        #endregion

        void Start()
        {
            if (!LauncherConst.CSharpBundleMode)
            {
                _finishedAll = true;
                return;
            }

            foreach (string name in LauncherConst.CSharpDLLArray)
            {
                AssemblyAssetbundle assemblyAB = new AssemblyAssetbundle(name);
                assemblyAB.ABDownloader = gameObject.AddComponent<AssetbundleDownloader>();
                assemblyAB.ABDownloader.SetDownloadParams(LauncherConst.CSAssemblyFolder + name, ABSaveMode.InMemory);
                assemblyAB.ABLoader = new AssemblyLoader();
                _assemblyABList.Add(assemblyAB);
            }
        }

        void Update()
        {
            if (_finishedAll)
            {
                return;
            }

            // a failed download counts as done.
            while (_loadedCount < _assemblyABList.Count)
            {
                AssemblyAssetbundle assemblyAB = _assemblyABList[_loadedCount];
                if (assemblyAB.ABDownloader.IsDownloadOK)
                {
                    assemblyAB.ABLoader.LoadAssembly(assemblyAB.ABDownloader.ABInMemory);
                }
                else if (!assemblyAB.ABDownloader.IsDownloadFailed)
                {
                    // A download still in flight stops this frame's walk even when later downloads
                    // are done, which keeps the array's load order.
                    return;
                }
                _loadedCount++;
            }

            Debug.Log(" CSharpLoader: finished loading " + _assemblyABList.Count + " assemblies.");
            _finishedAll = true;
        }
    }
}
