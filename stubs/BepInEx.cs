// Stand-in for BepInEx, not the real mod loader: the plugin attribute, BaseUnityPlugin, and the
// chainloader's part of loading the plugin classes of an assembly.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }

        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour { }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Each class marked [BepInPlugin] goes on one persistent manager object; of several with
        // the same GUID only the first is loaded.
        public static void LoadPlugins(Assembly assembly)
        {
            GameObject manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            foreach (IGrouping<string, Type> plugins in assembly.GetTypes()
                .Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.GetCustomAttribute<BepInPlugin>() != null)
                .GroupBy(type => type.GetCustomAttribute<BepInPlugin>().GUID))
                manager.AddComponent(plugins.First());
        }
    }
}
