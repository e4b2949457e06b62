// Stand-in for BepInEx: the chainloader, which creates plugins on the shared manager object.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static GameObject _managerObject;

        public static GameObject ManagerObject
        {
            get
            {
                // A reference check, not Unity's null check: after an engine reset the host calls
                // Reset, so a destroyed manager is never silently replaced.
                if (_managerObject is null)
                {
                    _managerObject = new GameObject("BepInEx_Manager");
                    UnityEngine.Object.DontDestroyOnLoad(_managerObject);
                }
                return _managerObject;
            }
        }

        // Plugins are added as components, as BepInEx does, so the engine sends them Awake and the rest.
        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
        {
            var plugins = new List<BaseUnityPlugin>();
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type) || !type.IsDefined(typeof(BepInPlugin), false))
                    continue;
                plugins.Add((BaseUnityPlugin)ManagerObject.AddComponent(type));
            }
            return plugins;
        }

        // The old manager belonged to the engine state the host has just thrown away.
        public static void Reset()
        {
            _managerObject = null;
        }
    }
}
