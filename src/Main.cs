/*
 * Registers custom factions, units, maps and prefabs from an embedded asset bundle into the game's
 * unit database when the plugin starts, then patches three named blueprints and attaches sound and
 * ability behaviours. Loader's Awake creates a persistent GameObject carrying Main, whose Awake
 * calls UManager.Init. Init registers assets in a fixed order so that later steps can find earlier
 * ones by name, and hands each prefab and blueprint to setGameObject and setUnitBlueprint for
 * changes keyed by name. The MonoBehaviours at the end run on spawned units: timed area effects,
 * spawn and death sounds, and a move that summons a mounted rider.
 */
using BepInEx;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using 梗多人物.Resources;
using System.Reflection;
using Landfall.TABS.AI.Components.Base;
using Landfall.TABS.AI.Components;
using System;
using Landfall.TABS.AI.Components.Modifiers;
using Landfall.TABS.DevUtilities;
using Landfall.TABS.Lobby.IO;
using SLMA;

namespace 梗多人物
{
    [BepInPlugin("SLMA.aoligei", "aoligei", "1.0.0")]
    internal class Loader : BaseUnityPlugin
    {
        /// <summary>
        /// DontDestroyOnLoad keeps the host object, and so Main, alive across scene loads; Main's
        /// own Awake runs as soon as AddComponent attaches it.
        /// </summary>
        private void Awake()
        {
            GameObject gameObject = new GameObject("梗多人物");
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            gameObject.AddComponent<Main>();
        }
    }
    [BepInPlugin("SLMA.aoligei", "aoligei", "1.0.0")]
    public class Main : BaseUnityPlugin
    {
        public LandfallUnitDatabase db;
        public void Awake() => UManager.Init(LandfallUnitDatabase.GetDatabase());
    }
    public static class UManager
    {
        /// <summary>
        /// Both bundles are built from embedded byte arrays by the static initialisers, before Init
        /// first reads them; every faction, map, prefab, blueprint and audio clip used below comes
        /// from 梗多人物包.
        /// </summary>
        public static AssetBundle 梗多人物包=AssetBundle.LoadFromMemory(梗多人物.Resources.Resources.梗多人物);
        public static AssetBundle 梗多场景包=AssetBundle.LoadFromMemory(梗多人物.Resources.Resources.梗多场景);
        /// <summary>
        /// The db argument goes unused; the database is fetched again into db2 and all registration
        /// goes through that reference.
        /// </summary>
        public static void Init(LandfallUnitDatabase db)
        {
            LandfallUnitDatabase db2 = LandfallUnitDatabase.GetDatabase();
            // Factions go in first, and a faction's unit is added only when UnitList doesn't
            // already hold it, so a unit listed by two factions is registered once.
            foreach (Faction faction in 梗多人物包.LoadAllAssets<Faction>())
            {
                db2.AddFactionWithID(faction);
                foreach (UnitBlueprint unit in faction.Units)
                    if (!db2.UnitList.Contains(unit))
                        db2.AddUnitWithID(unit);
            }
            foreach (MapAsset map in 梗多人物包.LoadAllAssets<MapAsset>())
            {
                // Maps is a non-public instance field, so it is read through reflection, the map
                // is appended and the list is assigned back, once per map; the prefab lists below
                // follow the same pattern.
                List<MapAsset> maps = ((List<MapAsset>)typeof(LandfallUnitDatabase).GetField("Maps", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(db2));
                maps.Add(map);
                typeof(LandfallUnitDatabase).GetField("Maps", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(db2, maps);
                // Writes each added map's name to the log through the error channel.
                Debug.LogError(map.Entity.Name);
            }
            // Each prefab lands in exactly one list, chosen by the first component found in the
            // order Unit, WeaponItem, ProjectileEntity, SpecialAbility, PropItem; a prefab with
            // none of these is not added to any list.
            foreach (GameObject gameObject in 梗多人物包.LoadAllAssets<GameObject>())
            {
                if (gameObject != null)
                {
                    // setGameObject runs before classification, so a prefab gets its extra
                    // component whichever list it ends up in, or none.
                    setGameObject(gameObject);
                    if (gameObject.GetComponent<Unit>())
                    {
                        List<GameObject> unitBases = ((List<GameObject>)typeof(LandfallUnitDatabase).GetField("UnitBases", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(db2));
                        unitBases.Add(gameObject);
                        typeof(LandfallUnitDatabase).GetField("UnitBases", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(db2, unitBases);
                    }
                    else if (gameObject.GetComponent<WeaponItem>())
                    {
                        List<GameObject> weapons = ((List<GameObject>)typeof(LandfallUnitDatabase).GetField("Weapons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(db2));
                        weapons.Add(gameObject);
                        typeof(LandfallUnitDatabase).GetField("Weapons", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(db2, weapons);
                    }
                    else if (gameObject.GetComponent<ProjectileEntity>())
                    {
                        List<GameObject> projectiles = ((List<GameObject>)typeof(LandfallUnitDatabase).GetField("Projectiles", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(db2));
                        projectiles.Add(gameObject);
                        typeof(LandfallUnitDatabase).GetField("Projectiles", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(db2, projectiles);
                    }
                    else if (gameObject.GetComponent<SpecialAbility>())
                    {
                        List<GameObject> combatMoves = ((List<GameObject>)typeof(LandfallUnitDatabase).GetField("CombatMoves", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(db2));
                        combatMoves.Add(gameObject);
                        typeof(LandfallUnitDatabase).GetField("CombatMoves", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(db2, combatMoves);
                    }
                    else if (gameObject.GetComponent<PropItem>())
                    {
                        List<GameObject> characterProps = ((List<GameObject>)typeof(LandfallUnitDatabase).GetField("CharacterProps", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(db2));
                        characterProps.Add(gameObject);
                        typeof(LandfallUnitDatabase).GetField("CharacterProps", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(db2, characterProps);
                    }
                }
            }
            // Blueprints come after the prefab step so UnitBaseList and WeaponList already contain
            // this bundle's prefabs; each reference is then swapped for the registered entry with
            // the same name. Example: a RightWeapon named X ends up pointing at the X in
            // WeaponList, and if several entries share that name the last one wins.
            foreach (UnitBlueprint unit in 梗多人物包.LoadAllAssets<UnitBlueprint>())
            {
                if (!db2.UnitList.Contains(unit))
                    db2.AddUnitWithID(unit);
                foreach (GameObject obj in db2.UnitBaseList)
                {
                    if (unit.UnitBase!=null && obj.name==unit.UnitBase.name)
                        unit.UnitBase = obj;
                    // A blueprint with no base gets the first entry SLMATool.组 returns for
                    // "UnitBases"; if UnitBaseList is empty the loop body never runs and the base
                    // stays null.
                    if (unit.UnitBase == null)
                        unit.UnitBase = SLMATool.组("UnitBases")[0];
                }
                foreach (GameObject weapon in db2.WeaponList)
                {
                    if (unit.RightWeapon!=null && weapon.name==unit.RightWeapon.name)
                        unit.RightWeapon = weapon;
                    if (unit.LeftWeapon != null && weapon.name == unit.LeftWeapon.name)
                        unit.LeftWeapon = weapon;
                }
                // Called last, so the name-based overrides replace anything the relinking above
                // assigned.
                setUnitBlueprint(unit);
            }
            // The sound hooks go on the first unit base from SLMATool.组, so every unit built from
            // that prefab carries all four components; each compares its name with the unit's
            // blueprint name in Start, so only the named unit plays the clip. Clips are looked up
            // by asset name in the bundle.
            CpPlay cp=SLMATool.组("UnitBases")[0].AddComponent<CpPlay>();
            cp.audioClip = 梗多人物包.LoadAsset<AudioClip>("2");
            cp.name = "老八";
            CpPlay cp1 = SLMATool.组("UnitBases")[0].AddComponent<CpPlay>();
            cp1.audioClip = 梗多人物包.LoadAsset<AudioClip>("3");
            cp1.name = "催逝员";
            // DiePlay waits for death instead of playing at spawn; 催逝员 gets both a spawn sound and
            // a death sound.
            DiePlay dp = SLMATool.组("UnitBases")[0].AddComponent<DiePlay>();
            dp.name = "催逝员";
            dp.audioClip = 梗多人物包.LoadAsset<AudioClip>("5");
            CpPlay cp2 = SLMATool.组("UnitBases")[0].AddComponent<CpPlay>();
            cp2.audioClip = 梗多人物包.LoadAsset<AudioClip>("6");
            cp2.name = "李云龙";
        }
        public static void setGameObject(GameObject gameObject)
        {
            // Only a prefab named exactly 鸡汤 receives the timed-effect component; every other
            // prefab passes through unchanged.
            if (gameObject.name == "鸡汤")
                gameObject.AddComponent<鸡汤>();
        }
        public static void setUnitBlueprint(UnitBlueprint unit)
        {
            // Each branch keys on the blueprint's display name and replaces movement, props and,
            // for some, prop data; a blueprint whose name matches no branch is left as loaded.
            if (unit.Entity.Name == "李云龙")
            {
                unit.MovementComponents=new List<IMovementComponent>() { new NeverStopRunning() };
                // Props are fetched by name from SLMALoader.SDic's "clothes" table and cast to
                // GameObject; the shoe and cap entries each appear twice in this array.
                unit.m_props = new GameObject[7]
                {
                    (GameObject)SLMALoader.SDic["clothes"]["Viking_Ullr_Shirt001"],
                    (GameObject)SLMALoader.SDic["clothes"]["Western_torso_001"],
                    (GameObject)SLMALoader.SDic["clothes"]["CarolinePants"],
                    (GameObject)SLMALoader.SDic["clothes"]["Farmer_Shoes001"],
                    (GameObject)SLMALoader.SDic["clothes"]["Cap002"],
                    (GameObject)SLMALoader.SDic["clothes"]["Farmer_Shoes001"],
                    (GameObject)SLMALoader.SDic["clothes"]["Cap002"]
                };
                GameObject move = SLMA.UPool.MyPool.AddObject("李云龙", (GameObject)SLMALoader.SDic["moves"]["Halfling_Jump"]);
                move.AddComponent<李云龙>();
                // Only the first event of the first ConditionalEvent found in the move's hierarchy
                // is changed: each of its conditions gets counter and value set to 12.
                EventCondition[] ecs = move.GetComponentInChildren<ConditionalEvent>().events[0].conditions;
                for (int k = 0; k < ecs.Length; k++)
                {
                    ecs[k].counter = 12;
                    ecs[k].value = 12;
                }
                // The move becomes the unit's only spawned child, which is how the 李云龙 Move
                // component reaches spawned units.
                unit.objectsToSpawnAsChildren = new GameObject[1] { move };
                // These assignments override whatever weapons the relinking step set for this
                // blueprint.
                unit.RightWeapon = (GameObject)SLMALoader.SDic["weapons"]["Piratesabre"];
                unit.LeftWeapon = (GameObject)SLMALoader.SDic["weapons"]["Luger"];
            }
            if (unit.Entity.Name == "催逝员")
            {
                unit.MovementComponents = new List<IMovementComponent>() { new KeepRangedDistance() };
                unit.m_props=new GameObject[8]
                {
                    (GameObject)SLMALoader.SDic["clothes"]["Cap002"],
                    (GameObject)SLMALoader.SDic["clothes"]["Western_gloves002"],
                    (GameObject)SLMALoader.SDic["clothes"]["Viking_Shirt002"],
                    (GameObject)SLMALoader.SDic["clothes"]["Renaissance_Shirt003"],
                    (GameObject)SLMALoader.SDic["clothes"]["Crusader_Shirt001"],
                    (GameObject)SLMALoader.SDic["clothes"]["asia_redjade_skirt001"],
                    (GameObject)SLMALoader.SDic["clothes"]["Crusader_Shoes001"],
                    (GameObject)SLMALoader.SDic["clothes"]["Medieval_Pants002"]
                };
                // Entries line up with m_props by index, eight each, and each m_colors array has
                // the same length as its m_isTeamColor array, whose elements default to false.
                unit.m_propData=new PropItemData[8]
                {
                    new PropItemData()
                    {
                        m_colors = new int[1] { 44 },
                        m_isTeamColor = new bool[1]
                    },
                    new PropItemData()
                    {
                        m_colors = new int[1] { 40 },
                        m_isTeamColor = new bool[1]
                    },
                    new PropItemData()
                    {
                        m_colors=new int[2] { 44,44 },
                        m_isTeamColor=new bool[2]
                    },
                    new PropItemData()
                    {
                        m_colors=new int[5]
                        {
                            44,
                            44,
                            -1,
                            49,
                            44
                        },
                        m_isTeamColor=new bool[5]
                    },
                    new PropItemData()
                    {
                        m_colors=new int[2] {44,40},
                        m_isTeamColor = new bool[2]
                    },
                    new PropItemData()
                    {
                        m_colors = new int[1] {54 },
                        m_isTeamColor = new bool[1]
                    },
                    new PropItemData()
                    {
                        m_colors = new int[1] { -1 },
                        m_isTeamColor = new bool[1]
                    },
                    new PropItemData()
                    {
                        m_colors = new int[1] {44 },
                        m_isTeamColor = new bool[1]
                    }
                };
            }
            if (unit.Entity.Name == "老八")
            {
                unit.MovementComponents = new List<IMovementComponent>() { new KeepRangedDistance() };
                unit.m_props = new GameObject[8]
                {
                    (GameObject)SLMALoader.SDic["clothes"]["DadHair001"],
                    (GameObject)SLMALoader.SDic["clothes"]["Pants002"],
                    (GameObject)SLMALoader.SDic["clothes"]["Shirt001"],
                    (GameObject)SLMALoader.SDic["clothes"]["LongShirt001"],
                    (GameObject)SLMALoader.SDic["clothes"]["Ottomanian_necklace001"],
                    (GameObject)SLMALoader.SDic["clothes"]["WW_AmericanBoots001"],
                    (GameObject)SLMALoader.SDic["clothes"]["legacy_superboxer_armwraps001"],
                    (GameObject)SLMALoader.SDic["clothes"]["HeroMask001"]
                };
                unit.m_propData = new PropItemData[8]
                {
                    new PropItemData()
                    {
                        // Only the first and fifth entries get a position offset, and only the
                        // first gets a scale; the rest keep the PropItemData defaults.
                        m_positionOffset=new Vector3(-0.0029065013f,0,-0.0029065013f),
                        m_scale=new Vector3(1f,1f,1.0032234f),
                        m_colors = new int[1] { 48 },
                        m_isTeamColor = new bool[1]
                    },
                    new PropItemData()
                    {
                        m_colors = new int[3] { 48, 43, 49 },
                        m_isTeamColor = new bool[3]
                    },
                    new PropItemData()
                    {
                        m_colors=new int[1] {49 },
                        m_isTeamColor=new bool[1]
                    },
                    new PropItemData()
                    {
                        m_colors=new int[1] {49 },
                        m_isTeamColor=new bool[1]
                    },
                    new PropItemData()
                    {
                        m_positionOffset=new Vector3(-0.0029065013f,-0.61875844f,-0.0029065013f),
                        m_colors=new int[2] {41,10 },
                        m_isTeamColor = new bool[2]
                    },
                    new PropItemData()
                    {
                        m_colors = new int[2] { 48, 48 },
                        m_isTeamColor = new bool[2]
                    },
                    new PropItemData()
                    {
                        m_colors = new int[1] { 49 },
                        m_isTeamColor = new bool[1]
                    },
                    new PropItemData()
                    {
                        m_colors = new int[2] {49,48 },
                        m_isTeamColor = new bool[2]
                    }
                };
            }
        }
    }
}
/// <summary>
/// Every needC seconds, applies two effects from SLMALoader's "effects" table to each unit of
/// another team within 15 units of this object.
/// </summary>
public class 鸡汤:MonoBehaviour
{
    Unit unit;
    /// <summary>
    /// Elapsed time since the last pulse. Example: at 60 frames per second each frame adds about
    /// 0.0167, so the pulse fires after roughly 180 frames; any overshoot past 3 is discarded by
    /// the reset.
    /// </summary>
    float nowC;
    float needC=3f;
    void Start()
    {
        // The owner is taken from the TeamHolder's spawner, so this object must be created with a
        // TeamHolder whose spawner has a Unit; that unit's Team decides who counts as an enemy.
        unit=GetComponent<TeamHolder>().spawner.GetComponent<Unit>();
    }
    public void Update()
    {
        nowC+=Time.deltaTime;
        if (nowC >= needC)
        {
            // Distance is measured from each unit's hip to this object's position, and
            // FindObjectsOfType scans all active units each time the timer fires.
            Unit[] units = FindObjectsOfType<Unit>().Where(target => Vector3.Distance(target.data.hip.transform.position, transform.position) <= 15 && target.Team != unit.Team).ToArray();
            for (int k = 0; k < units.Length; k++)
            {
                // When AddEffectToTarget returns null, the effect prefab is instantiated under the
                // target's root, placed at the target, turned to face from this object toward the
                // target's rig, given a TeamHolder pointing at this object's root, and started.
                UnitEffectBase pharaohEffect = UnitEffectBase.AddEffectToTarget(units[k].transform.gameObject, ((GameObject)SLMALoader.SDic["effects"]["E_Pharaoh"]).GetComponent<UnitEffectBase>());
                if (pharaohEffect==null)
                {
                    GameObject pharaohObject = Instantiate((GameObject)SLMALoader.SDic["effects"]["E_Pharaoh"], units[k].transform.root);
                    pharaohObject.transform.position = units[k].transform.position;
                    pharaohObject.transform.rotation = Quaternion.LookRotation(units[k].data.mainRig.position - transform.position);
                    pharaohEffect = pharaohObject.GetComponent<UnitEffectBase>();
                    TeamHolder.AddTeamHolder(pharaohObject, gameObject.transform.root.gameObject);
                    pharaohEffect.DoEffect();
                }
                else
                {
                    // An existing effect is turned to face from this object to the target's rig
                    // and pinged, which refreshes it.
                    pharaohEffect.transform.rotation = Quaternion.LookRotation(units[k].data.mainRig.position - transform.position);
                    pharaohEffect.Ping();
                }
                // The potion effect follows the same create-or-refresh path, independently of
                // whether the pharaoh effect was new or refreshed.
                UnitEffectBase potionEffect = UnitEffectBase.AddEffectToTarget(units[k].transform.gameObject, ((GameObject)SLMALoader.SDic["effects"]["E_PotionEffect"]).GetComponent<UnitEffectBase>());
                if (potionEffect == null)
                {
                    GameObject potionObject = Instantiate((GameObject)SLMALoader.SDic["effects"]["E_PotionEffect"], units[k].transform.root);
                    potionObject.transform.position = units[k].transform.position;
                    potionObject.transform.rotation = Quaternion.LookRotation(units[k].data.mainRig.position - transform.position);
                    potionEffect = potionObject.GetComponent<UnitEffectBase>();
                    TeamHolder.AddTeamHolder(potionObject, gameObject.transform.root.gameObject);
                    potionEffect.DoEffect();
                }
                else
                {
                    potionEffect.transform.rotation = Quaternion.LookRotation(units[k].data.mainRig.position - transform.position);
                    potionEffect.Ping();
                }
            }
            // The reset happens only after every target has been handled, so the next pulse comes
            // a full needC later.
            nowC = 0;
        }
    }
}
/// <summary>
/// Plays audioClip once at spawn on a unit whose blueprint display name equals name.
/// </summary>
public class CpPlay:MonoBehaviour
{
    public AudioClip audioClip;
    /// <summary>
    /// Declared in this class, so code typed as CpPlay, such as cp.name in Init, writes this field
    /// rather than the GameObject's name.
    /// </summary>
    public string name;
    void Start()
    {
        if (GetComponent<Unit>().unitBlueprint.Entity.Name==name)
        {
            // Adds an AudioSource holding the clip to the unit's object and starts it.
            GetComponent<Unit>().gameObject.AddComponent<AudioSource>().clip = audioClip;
            GetComponent<Unit>().gameObject.GetComponent<AudioSource>().Play();
        }
    }
}
/// <summary>
/// Plays audioClip when a unit whose blueprint name equals name dies; the source is created in
/// Start so it already exists when the death action fires.
/// </summary>
public class DiePlay:MonoBehaviour
{
    public string name;
    public AudioClip audioClip;
    AudioSource audioSource;
    void Start()
    {
        if (GetComponent<Unit>().unitBlueprint.Entity.Name == name)
        {
            (audioSource = GetComponent<Unit>().gameObject.AddComponent<AudioSource>()).clip = audioClip;
            // The die action calls Play, which uses the audioSource stored above; units whose name
            // doesn't match register nothing.
            GetComponent<Unit>().data.healthHandler.AddDieAction(()=>Play());
        }
    }
    void Play()
    {
        audioSource.Play();
    }
}
/// <summary>
/// Plays clip "7" on the unit root and spawns a mount carrying a weaponless 催逝员 rider at the unit's
/// rig.
/// </summary>
public class 李云龙:Move
{
    public void Call()
    {
        Unit unit = transform.root.gameObject.GetComponent<Unit>();
        // An AudioSource already on the root is reused with its clip replaced; otherwise one is
        // added first, so the root keeps one source for this call.
        if (transform.root.gameObject.GetComponent<AudioSource>())
        {
            transform.root.gameObject.GetComponent<AudioSource>().clip = 梗多人物.UManager.梗多人物包.LoadAsset<AudioClip>("7");
            transform.root.gameObject.GetComponent<AudioSource>().Play();
        }
        else
        {
            transform.root.gameObject.AddComponent<AudioSource>().clip = 梗多人物.UManager.梗多人物包.LoadAsset<AudioClip>("7");
            transform.root.gameObject.GetComponent<AudioSource>().Play();
        }
        Debug.Log("go");
        // Instantiate copies the bundle blueprint, so clearing the weapons leaves the registered
        // 催逝员 unchanged.
        UnitBlueprint rider= UnityEngine.Object.Instantiate(梗多人物.UManager.梗多人物包.LoadAsset<UnitBlueprint>("催逝员"));
        rider.RightWeapon = null;
        rider.LeftWeapon = null;
        Debug.Log("go");
        // The mount is a copy of entry 53 in the list SLMATool.super组 returns for "Units", and its
        // Riders field is set to the single rider.
        UnitBlueprint mount= UnityEngine.Object.Instantiate(SLMATool.super组<UnitBlueprint>("Units")[53]);
        mount.SetField("Riders", new UnitBlueprint[] {rider });
        Debug.Log("go");
        // The mount appears at the caster's main rig position and rotation, on the caster's team.
        mount.Spawn(unit.data.mainRig.position,unit.data.mainRig.rotation,unit.data.team,1);
    }
    /// <summary>
    /// The enemy arguments are ignored; each trigger of the move just runs Call.
    /// </summary>
    public override void DoMove(Rigidbody enemyWeapon, Rigidbody enemyTorso, DataHandler targetData)
    {
        Call();
    }
}
