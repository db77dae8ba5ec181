using System.Linq;
using System.Resources;
using System.Text;
using BepInEx.Bootstrap;
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using Landfall.TABS.AI.Components.Modifiers;
using Landfall.TABS.DevUtilities;
using Landfall.TABS.Lobby.IO;
using SLMA;
using UnityEngine;
using Xunit;
using 梗多人物;

// The stand-ins keep one database and one scene, as the game does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    static readonly string Shipped = Encoding.UTF8.GetString((byte[])new ResourceManager("梗多人物", typeof(Main).Assembly).GetObject("aoligei"));
    static readonly LandfallUnitDatabase Db = LandfallUnitDatabase.GetDatabase();

    // As Main.Awake does, with a bundle of the shipped assets and the test's own.
    static AssetBundle Init(string bundle)
    {
        // Each call loads a fresh bundle, so its assets are new objects, while Db keeps everything
        // that earlier calls registered.
        UManager.梗多人物包 = AssetBundle.LoadFromMemory(Encoding.UTF8.GetBytes(bundle));
        UManager.Init(Db);
        return UManager.梗多人物包;
    }

    /// <summary>
    /// Distinct collapses a clip heard from several sources into one name, so two sources playing
    /// clip 3 give just "3".
    /// </summary>
    static string Playing(GameObject unit) =>
        string.Join(",", unit.GetComponentsInChildren<AudioSource>().Where(source => source.isPlaying).Select(source => source.clip.name).Distinct());

    static UnitEffectBase[] Effects(GameObject unit) => unit.GetComponentsInChildren<UnitEffectBase>();

    [Fact]
    public void ChainloaderStartsMainOnAPersistentObjectThatRegistersTheShippedUnits()
    {
        // Other tests may already have added units, so only those appended after this count are
        // checked.
        int before = Db.UnitList.Count;
        UManager.梗多人物包 = AssetBundle.LoadFromMemory(Encoding.UTF8.GetBytes(Shipped));
        Chainloader.LoadPlugins(typeof(Main).Assembly);
        GameObject host = UnityEngine.Object.FindObjectsOfType<Main>().Single().gameObject;
        Assert.Equal("梗多人物", host.name);
        Assert.Contains(host, Engine.Persistent);
        Assert.Equal(new[] { "老八", "催逝员", "李云龙" }, Db.UnitList.Skip(before).Select(unit => unit.Entity.Name));
    }

    [Fact]
    public void FactionsAndTheirUnitsAreAddedEachUnitOnce()
    {
        // Unit 甲 is listed by two factions; the Single check demands that it was registered only
        // once all the same.
        AssetBundle bundle = Init(Shipped + "UnitBlueprint 甲 Entity.Name=甲\nFaction 甲方 Units=甲\nFaction 乙方 Units=甲");
        Assert.Subset(SLMATool.super组<Faction>("Factions").ToHashSet(), bundle.LoadAllAssets<Faction>().ToHashSet());
        Assert.Single(Db.UnitList, bundle.LoadAsset<UnitBlueprint>("甲"));
    }

    [Fact]
    public void MapsAreAdded()
    {
        AssetBundle bundle = Init(Shipped + "MapAsset 图 Entity.Name=图");
        Assert.Contains(bundle.LoadAsset<MapAsset>("图"), SLMATool.super组<MapAsset>("Maps"));
    }

    [Fact]
    public void EachPrefabGoesIntoTheListOfItsFirstComponentOnly()
    {
        // Each prefab's second component belongs to another list, and 空 has none; the expected
        // result puts each prefab in its first component's list only, with 空 in none.
        AssetBundle bundle = Init(Shipped + "GameObject 兵 Unit WeaponItem\nGameObject 刀 WeaponItem ProjectileEntity\n" +
            "GameObject 弹 ProjectileEntity SpecialAbility\nGameObject 技 SpecialAbility PropItem\nGameObject 帽 PropItem\nGameObject 空");
        GameObject[] prefabs = bundle.LoadAllAssets<GameObject>();
        // Intersect keeps only this bundle's prefabs, because the lists also hold the game's
        // prefabs and those of earlier tests.
        string Registered(string list) => string.Join(",", SLMATool.组(list).Intersect(prefabs).Select(prefab => prefab.name));
        Assert.Equal(new[] { "兵", "刀", "弹", "技", "帽" },
            new[] { "UnitBases", "Weapons", "Projectiles", "CombatMoves", "CharacterProps" }.Select(Registered));
        Assert.NotNull(bundle.LoadAsset<GameObject>("鸡汤").GetComponent<鸡汤>());
    }

    [Fact]
    public void BlueprintsAreLinkedToTheRegisteredPrefabsOfTheSameName()
    {
        // The bundle's own Humanoid, Piratesabre and Luger objects share names with database
        // prefabs. The test expects the blueprint to point at the database's prefabs instead, and
        // expects 丙, which has no UnitBase, to point at the first unit base.
        AssetBundle bundle = Init(Shipped + "GameObject Humanoid\nGameObject Piratesabre\nGameObject Luger\n" +
            "UnitBlueprint 乙 Entity.Name=乙 UnitBase=Humanoid RightWeapon=Luger LeftWeapon=Piratesabre\nUnitBlueprint 丙 Entity.Name=丙");
        UnitBlueprint linked = bundle.LoadAsset<UnitBlueprint>("乙");
        Assert.Contains(linked, Db.UnitList);
        Assert.Same(Db.UnitBaseList.Single(prefab => prefab.name == "Humanoid"), linked.UnitBase);
        Assert.Same(Db.WeaponList.Single(prefab => prefab.name == "Luger"), linked.RightWeapon);
        Assert.Same(Db.WeaponList.Single(prefab => prefab.name == "Piratesabre"), linked.LeftWeapon);
        Assert.Same(Db.UnitBaseList[0], bundle.LoadAsset<UnitBlueprint>("丙").UnitBase);
    }

    [Fact]
    public void TheThreeUnitsGetTheirOutfitsMovementAndWeapons()
    {
        AssetBundle bundle = Init(Shipped);
        UnitBlueprint li = bundle.LoadAsset<UnitBlueprint>("李云龙"), cui = bundle.LoadAsset<UnitBlueprint>("催逝员"), lao = bundle.LoadAsset<UnitBlueprint>("老八");
        Assert.IsType<NeverStopRunning>(Assert.Single(li.MovementComponents));
        Assert.IsType<KeepRangedDistance>(Assert.Single(cui.MovementComponents));
        Assert.IsType<KeepRangedDistance>(Assert.Single(lao.MovementComponents));
        Assert.Equal(new[] { 7, 8, 8 }, new[] { li, cui, lao }.Select(unit => unit.m_props.Length));
        // Every prop must be one of the database's CharacterProps, not a new object.
        Assert.Subset(SLMATool.组("CharacterProps").ToHashSet(), new[] { li, cui, lao }.SelectMany(unit => unit.m_props).ToHashSet());
        Assert.Equal(new[] { 44, 44, -1, 49, 44 }, cui.m_propData[3].m_colors);
        Assert.Equal(new[] { 41, 10 }, lao.m_propData[4].m_colors);
        Assert.Equal(new Vector3(-0.0029065013f, -0.61875844f, -0.0029065013f), lao.m_propData[4].m_positionOffset);
        Assert.Equal(new Vector3(1f, 1f, 1.0032234f), lao.m_propData[0].m_scale);
        Assert.Equal(new[] { "Piratesabre", "Luger" }, new[] { li.RightWeapon.name, li.LeftWeapon.name });

        GameObject jump = Assert.Single(li.objectsToSpawnAsChildren);
        // The jump must be a separate object from the database's Halfling_Jump prefab, not that
        // prefab itself.
        Assert.NotSame(SLMALoader.SDic["moves"]["Halfling_Jump"], jump);
        Assert.NotNull(jump.GetComponent<李云龙>());
        Assert.All(jump.GetComponentInChildren<ConditionalEvent>().events[0].conditions, condition => Assert.Equal((12, 12f), (condition.counter, condition.value)));
    }

    [Fact]
    public void UnitsPlayTheirOwnVoiceLineAnd催逝员ItsDeathClip()
    {
        AssetBundle bundle = Init(Shipped);
        // These units are placed at z 1000 so they stay far from other tests' units.
        GameObject Spawn(UnitBlueprint unit) => unit.Spawn(new Vector3(0, 0, 1000), Quaternion.identity, Team.Red, 1)[0];
        GameObject lao = Spawn(bundle.LoadAsset<UnitBlueprint>("老八")), cui = Spawn(bundle.LoadAsset<UnitBlueprint>("催逝员"));
        GameObject li = Spawn(bundle.LoadAsset<UnitBlueprint>("李云龙")), plain = Spawn(Db.UnitList[0]);
        // One step runs each new component's Start and then its Update once.
        Engine.Step(0.02f);
        Assert.Equal(new[] { "2", "3", "6", "" }, new[] { lao, cui, li, plain }.Select(Playing));
        cui.GetComponent<Unit>().data.healthHandler.Die();
        Assert.Equal("3,5", Playing(cui));
    }

    [Fact]
    public void 鸡汤GivesEnemiesWithin15BothEffectsEveryThreeSeconds()
    {
        AssetBundle bundle = Init(Shipped);
        // Spawned at distances 0, 5, 15 and 16 from the soup at x 0; the owner and the ally are
        // Red and the two enemies Blue, with 15 expected in range and 16 not.
        GameObject At(float x, Team team) => Db.UnitList[0].Spawn(new Vector3(x, 0, 2000), Quaternion.identity, team, 1)[0];
        GameObject owner = At(0, Team.Red), ally = At(5, Team.Red), near = At(15, Team.Blue), far = At(16, Team.Blue);
        GameObject soup = UnityEngine.Object.Instantiate(bundle.LoadAsset<GameObject>("鸡汤"));
        soup.transform.position = new Vector3(0, 0, 2000);
        TeamHolder.AddTeamHolder(soup, owner);
        // 140 steps of 0.025 s make 3.5 s, by which time each effect must have been done exactly
        // once on the near enemy.
        for (int frame = 0; frame < 140; frame++)
            Engine.Step(0.025f);
        Assert.Equal(new[] { "E_Pharaoh", "E_PotionEffect" }, Effects(near).Where(effect => effect.timesDone == 1).Select(effect => effect.gameObject.name));
        Assert.Empty(Effects(ally).Concat(Effects(far)).Concat(Effects(owner)));
        int[] pings = Effects(near).Select(effect => effect.timesPinged).ToArray();
        // Another 120 steps, 3 s, must add exactly one ping per effect.
        for (int frame = 0; frame < 120; frame++)
            Engine.Step(0.025f);
        Assert.Equal(pings.Select(count => count + 1), Effects(near).Select(effect => effect.timesPinged));
    }

    [Fact]
    public void 李云龙MoveSummonsAMountOnTheCastersTeamRiddenByAnUnarmed催逝员()
    {
        // Gives the bundled 催逝员 a right weapon and adds a Luger object for it, so the test can
        // check that the rider spawns unarmed while the bundled blueprint keeps its weapon.
        AssetBundle bundle = Init(Shipped.Replace("Entity.Name=催逝员", "Entity.Name=催逝员 RightWeapon=Luger") + "GameObject Luger");
        GameObject caster = bundle.LoadAsset<UnitBlueprint>("李云龙").Spawn(new Vector3(3, 0, 3000), Quaternion.identity, Team.Blue, 1)[0];
        caster.GetComponentInChildren<李云龙>().DoMove(null, null, null);
        Assert.Equal("7", Playing(caster));
        // The mount is the root unit, other than the caster, that stands exactly where the caster
        // stands.
        Unit mount = UnityEngine.Object.FindObjectsOfType<Unit>().Single(unit => unit.transform.root == unit.transform && unit.gameObject != caster && unit.transform.position.Equals(caster.transform.position));
        Assert.Equal((Db.UnitList[53].Entity.Name, Team.Blue), (mount.unitBlueprint.Entity.Name, mount.Team));
        Assert.NotSame(Db.UnitList[53], mount.unitBlueprint);
        UnitBlueprint rider = mount.gameObject.GetComponentsInChildren<Unit>().Skip(1).Single().unitBlueprint;
        Assert.Equal(("催逝员", null, null), (rider.Entity.Name, rider.RightWeapon, rider.LeftWeapon));
        Assert.NotNull(bundle.LoadAsset<UnitBlueprint>("催逝员").RightWeapon);
    }
}
