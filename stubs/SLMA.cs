// Stand-in for SLMA, the modding library, not the real one: its helpers that the plugin calls,
// working on the game's stand-in (stubs/Game.cs).
using System.Collections.Generic;
using System.Reflection;
using Landfall.TABS;
using UnityEngine;

namespace SLMA
{
    public static class SLMATool
    {
        public static List<GameObject> 组(string field) => super组<GameObject>(field);

        // A private list of the game's database, by field name.
        public static List<T> super组<T>(string field) =>
            (List<T>)typeof(LandfallUnitDatabase).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(LandfallUnitDatabase.GetDatabase());

        public static void SetField(this object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    public static class SLMALoader
    {
        // The game's objects by category, then by name.
        public static readonly Dictionary<string, Dictionary<string, Object>> SDic = new Dictionary<string, Dictionary<string, Object>>
        {
            ["clothes"] = Named("CharacterProps"),
            ["weapons"] = Named("Weapons"),
            ["moves"] = Named("CombatMoves"),
            ["effects"] = Named("Effects"),
        };

        static Dictionary<string, Object> Named(string field)
        {
            Dictionary<string, Object> named = new Dictionary<string, Object>();
            foreach (GameObject gameObject in SLMATool.组(field))
                named[gameObject.name] = gameObject;
            return named;
        }
    }

    public class UPool
    {
        public static readonly UPool MyPool = new UPool();
        readonly Dictionary<string, GameObject> pool = new Dictionary<string, GameObject>();

        // A copy of the prefab, kept out of the scene under the name.
        public GameObject AddObject(string name, GameObject prefab) => pool[name] = Engine.Copy(prefab, null, false);
    }
}
