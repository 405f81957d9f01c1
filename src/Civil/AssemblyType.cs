/**
 * AssemblyType: add a component by the name of a project type, found in the loaded assemblies (downloaded ones too).
**/
using System;
using System.Reflection;
using UnityEngine;

namespace Civil
{
    public static class AssemblyType
    {
        public static Component AddComponentByType(GameObject go, string typeName)
        {
            string fullName = LauncherConst.ProjectNameSpace + "." + typeName;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null)
                {
                    return go.AddComponent(type);
                }
            }

            Debug.LogError(" AssemblyType: can't find type " + fullName + ".");
            return null;
        }
    }
}
