/**
 * LoadAssets: instantiate launcher prefabs from Resources and mount panels under the UI camera.
**/
using UnityEngine;

namespace Civil
{
    public static class LoadAssets
    {
        // the instance is named after its asset, so GameObject.Find finds it by that name.
        public static GameObject LoadAndInstantiateGameObject(string path)
        {
            GameObject prefab = Resources.Load<GameObject>(path);
            GameObject go = GameObject.Instantiate(prefab);
            go.name = prefab.name;
            return go;
        }

        // returns the panel's controller, added by its type name.
        public static Component CreatePanelAndMountToUICam(GameObject uiRoot, string panelPath, string ctrlName)
        {
            GameObject panelGo = LoadAndInstantiateGameObject(panelPath);
            panelGo.transform.parent = uiRoot.transform.FindChild(LauncherConst.UIPanelRootPath);
            return AssemblyType.AddComponentByType(panelGo, ctrlName);
        }
    }
}
