// Stand-in for the game's own types (Landfall.TABS and the namespaces below it), not the game: what
// the plugin calls, a database that already holds the game content the plugin names (blank
// prefabs under those names), and the battle parts the host drives: spawning, dying, effects.
using System;
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS.AI.Components.Base;
using Landfall.TABS.Lobby.IO;
using Landfall.TABS.UnitEditor;
using UnityEngine;

namespace Landfall.TABS
{
    public class DatabaseEntity
    {
        public string Name;
    }

    public class LandfallUnitDatabase
    {
        static LandfallUnitDatabase database;
        List<Faction> Factions = new List<Faction>();
        List<UnitBlueprint> Units = new List<UnitBlueprint>();
        List<MapAsset> Maps = new List<MapAsset>();
        List<GameObject> UnitBases = Prefabs<Unit>("Humanoid");
        List<GameObject> Weapons = Prefabs<WeaponItem>("Piratesabre Luger");
        List<GameObject> Projectiles = new List<GameObject>();
        List<GameObject> CombatMoves = Prefabs<SpecialAbility>("Halfling_Jump");
        List<GameObject> CharacterProps = Prefabs<PropItem>("Viking_Ullr_Shirt001 Western_torso_001 CarolinePants Farmer_Shoes001 " +
            "Cap002 Western_gloves002 Viking_Shirt002 Renaissance_Shirt003 Crusader_Shirt001 asia_redjade_skirt001 Crusader_Shoes001 " +
            "Medieval_Pants002 DadHair001 Pants002 Shirt001 LongShirt001 Ottomanian_necklace001 WW_AmericanBoots001 " +
            "legacy_superboxer_armwraps001 HeroMask001");
        List<GameObject> Effects = Prefabs<UnitEffectBase>("E_Pharaoh E_PotionEffect");

        LandfallUnitDatabase()
        {
            CombatMoves[0].AddComponent<ConditionalEvent>().events = new[]
            {
                new ConditionalEventInstance { conditions = new[] { new EventCondition(), new EventCondition() } }
            };
            for (int i = 0; i < 54; i++)
                Units.Add(new UnitBlueprint { name = "Unit" + i, Entity = { Name = "Unit" + i }, UnitBase = UnitBases[0] });
        }

        static List<GameObject> Prefabs<T>(string names) where T : Component =>
            names.Split(' ').Select(name =>
            {
                GameObject prefab = new GameObject(name, false);
                prefab.AddComponent<T>();
                return prefab;
            }).ToList();

        public static LandfallUnitDatabase GetDatabase() => database ??= new LandfallUnitDatabase();

        public List<UnitBlueprint> UnitList => Units;
        public List<GameObject> UnitBaseList => UnitBases;
        public List<GameObject> WeaponList => Weapons;

        public void AddFactionWithID(Faction faction) => Factions.Add(faction);
        public void AddUnitWithID(UnitBlueprint unit) => Units.Add(unit);
    }

    public class Faction : ScriptableObject
    {
        public UnitBlueprint[] Units;
    }

    public class UnitBlueprint : ScriptableObject
    {
        public DatabaseEntity Entity = new DatabaseEntity();
        public GameObject UnitBase, RightWeapon, LeftWeapon;
        public List<IMovementComponent> MovementComponents = new List<IMovementComponent>();
        public GameObject[] m_props, objectsToSpawnAsChildren = new GameObject[0];
        public PropItemData[] m_propData;
        UnitBlueprint[] Riders = new UnitBlueprint[0];

        // Copies of UnitBase in the scene, each with its data and the objects to spawn as its
        // children, carrying its riders.
        public GameObject[] Spawn(Vector3 position, Quaternion rotation, Team team, int amount)
        {
            GameObject[] spawned = new GameObject[amount];
            for (int i = 0; i < amount; i++)
            {
                GameObject gameObject = spawned[i] = UnityEngine.Object.Instantiate(UnitBase);
                gameObject.transform.position = position;
                gameObject.transform.rotation = rotation;
                Unit unit = gameObject.GetComponent<Unit>();
                unit.unitBlueprint = this;
                unit.data = gameObject.AddComponent<DataHandler>();
                unit.data.team = team;
                unit.data.mainRig = unit.data.hip = gameObject.AddComponent<Rigidbody>();
                unit.data.healthHandler = gameObject.AddComponent<HealthHandler>();
                foreach (GameObject child in objectsToSpawnAsChildren)
                    UnityEngine.Object.Instantiate(child, gameObject.transform);
                foreach (UnitBlueprint rider in Riders)
                    rider.Spawn(position, rotation, team, 1)[0].transform.SetParent(gameObject.transform);
            }
            return spawned;
        }
    }

    public enum Team { Red, Blue }

    public class Unit : MonoBehaviour
    {
        public DataHandler data;
        public UnitBlueprint unitBlueprint;
        public Team Team => data.team;
    }

    public class DataHandler : MonoBehaviour
    {
        public Team team;
        public Rigidbody mainRig, hip;
        public HealthHandler healthHandler;
    }

    public class HealthHandler : MonoBehaviour
    {
        readonly List<Action> dieActions = new List<Action>();

        public void AddDieAction(Action action) => dieActions.Add(action);

        /// <summary>Stand-in only, for the host: the unit dies and its die actions run.</summary>
        public void Die() => dieActions.ForEach(action => action());
    }

    public class WeaponItem : MonoBehaviour { }

    public class ProjectileEntity : MonoBehaviour { }

    public class SpecialAbility : MonoBehaviour { }

    public class PropItem : MonoBehaviour { }

    public class ConditionalEvent : MonoBehaviour
    {
        public ConditionalEventInstance[] events;
    }

    public class ConditionalEventInstance
    {
        public EventCondition[] conditions;
    }

    public class EventCondition
    {
        public int counter;
        public float value;
    }

    public abstract class Move : MonoBehaviour
    {
        public abstract void DoMove(Rigidbody enemyWeapon, Rigidbody enemyTorso, DataHandler targetData);
    }
}

namespace Landfall.TABS.UnitEditor
{
    public class PropItemData
    {
        public int[] m_colors;
        public bool[] m_isTeamColor;
        public Vector3 m_positionOffset, m_scale;
    }
}

namespace Landfall.TABS.AI.Components.Base
{
    public interface IMovementComponent { }
}

namespace Landfall.TABS.AI.Components
{
    using Landfall.TABS.AI.Components.Base;

    public class KeepRangedDistance : IMovementComponent { }
}

namespace Landfall.TABS.AI.Components.Modifiers
{
    using Landfall.TABS.AI.Components.Base;

    public class NeverStopRunning : IMovementComponent { }
}

namespace Landfall.TABS.DevUtilities
{
    public class TeamHolder : MonoBehaviour
    {
        public GameObject spawner;
        public Team team;

        // The target takes the spawner's team: its unit's, or the team the spawner itself holds.
        public static void AddTeamHolder(GameObject target, GameObject spawner)
        {
            TeamHolder holder = target.AddComponent<TeamHolder>();
            holder.spawner = spawner;
            Unit unit = spawner.GetComponent<Unit>();
            holder.team = unit ? unit.Team : spawner.GetComponent<TeamHolder>().team;
        }
    }
}

namespace Landfall.TABS.Lobby.IO
{
    public class MapAsset : ScriptableObject
    {
        public DatabaseEntity Entity = new DatabaseEntity();
    }

    // timesDone and timesPinged are the stand-in's trace, for the host to read.
    public class UnitEffectBase : MonoBehaviour
    {
        public int timesDone, timesPinged;

        // The effect of the same kind (the same prefab name) already under the target, else null.
        public static UnitEffectBase AddEffectToTarget(GameObject target, UnitEffectBase prefab) =>
            target.GetComponentsInChildren<UnitEffectBase>().FirstOrDefault(effect => effect.gameObject.name == prefab.gameObject.name);

        public void DoEffect() => timesDone++;

        public void Ping() => timesPinged++;
    }
}
