// Plays the host's part, with the stand-ins of stubs/: BepInEx's chainloader loads the plugin, the
// game's database shows what it registered, and the game runs one short battle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using Landfall.TABS;
using Landfall.TABS.DevUtilities;
using Landfall.TABS.Lobby.IO;
using SLMA;
using UnityEngine;
using 梗多人物;

LandfallUnitDatabase db = LandfallUnitDatabase.GetDatabase();
string[] prefabLists = { "UnitBases", "Weapons", "Projectiles", "CombatMoves", "CharacterProps" };
// These counts are taken before loading, and the database only appends, so skipping them below
// leaves just the plugin's additions.
int gameUnits = db.UnitList.Count;
Dictionary<string, int> gamePrefabs = prefabLists.ToDictionary(list => list, list => SLMATool.组(list).Count);

Chainloader.LoadPlugins(Assembly.Load("梗多人物"));

// Tolerates a null array, such as a blueprint with no props, and null entries, printing an empty
// name for each.
string Names(IEnumerable<UnityEngine.Object> objects) => string.Join(", ", (objects ?? new UnityEngine.Object[0]).Select(o => o?.name));
foreach (Faction faction in SLMATool.super组<Faction>("Factions"))
    Console.WriteLine($"faction {faction.name}: {string.Join(", ", faction.Units.Select(unit => unit.Entity.Name))}");
foreach (UnitBlueprint unit in db.UnitList.Skip(gameUnits))
    Console.WriteLine($"unit {unit.Entity.Name}: base {unit.UnitBase?.name}; weapons {unit.RightWeapon?.name}, {unit.LeftWeapon?.name}; " +
        $"movement {string.Join(", ", unit.MovementComponents.Select(movement => movement.GetType().Name))}; props {Names(unit.m_props)}");
Console.WriteLine($"maps: {string.Join(", ", SLMATool.super组<MapAsset>("Maps").Select(map => map.Entity.Name))}");
foreach (string list in prefabLists)
    Console.WriteLine($"{list} from the plugin: {Names(SLMATool.组(list).Skip(gamePrefabs[list]))}");

GameObject Spawn(UnitBlueprint unit, float x, Team team) => unit.Spawn(new Vector3(x, 0, 0), Quaternion.identity, team, 1)[0];
UnitBlueprint Bundled(string name) => UManager.梗多人物包.LoadAsset<UnitBlueprint>(name);
string Playing(GameObject unit) => string.Join(", ", unit.GetComponentsInChildren<AudioSource>().Where(source => source.isPlaying).Select(source => source.clip.name));
string Effects(GameObject unit) => string.Join(", ", unit.GetComponentsInChildren<UnitEffectBase>().Select(effect => $"{effect.gameObject.name} (done {effect.timesDone}, pinged {effect.timesPinged})"));

Console.WriteLine("battle:");
Dictionary<string, GameObject> red = new Dictionary<string, GameObject>
{
    ["老八"] = Spawn(Bundled("老八"), 0, Team.Red),
    ["催逝员"] = Spawn(Bundled("催逝员"), 2, Team.Red),
    ["李云龙"] = Spawn(Bundled("李云龙"), 4, Team.Red),
    [db.UnitList[0].Entity.Name] = Spawn(db.UnitList[0], 6, Team.Red),
};
// With the 鸡汤 object placed at x 20, these units stand 10 and 40 away, matching the labels printed
// below.
GameObject near = Spawn(db.UnitList[1], 30, Team.Blue), far = Spawn(db.UnitList[2], 60, Team.Blue);
GameObject soup = UnityEngine.Object.Instantiate(UManager.梗多人物包.LoadAsset<GameObject>("鸡汤"));
soup.transform.position = new Vector3(20, 0, 0);
// The soup takes its team, Red, from 李云龙's unit.
TeamHolder.AddTeamHolder(soup, red["李云龙"]);
// 70 steps of 0.05 s give 3.5 s of game time.
for (int frame = 0; frame < 70; frame++)
    Engine.Step(0.05f);
foreach (KeyValuePair<string, GameObject> unit in red)
    Console.WriteLine($"{unit.Key} plays: {Playing(unit.Value)}");
Console.WriteLine($"enemy 10 from 鸡汤 carries: {Effects(near)}");
Console.WriteLine($"enemy 40 from 鸡汤 carries: {Effects(far)}");

red["李云龙"].GetComponentInChildren<李云龙>().DoMove(null, null, null);
// FindObjectsOfType walks Engine.Roots in creation order, and riders are reparented off the roots,
// so the last root unit is the newest spawned unit, taken here to be the summoned mount.
Unit mount = UnityEngine.Object.FindObjectsOfType<Unit>().Last(unit => unit.transform.root == unit.transform);
// Index 0 is the mount's own Unit, because an object's own components come before its children's;
// index 1 is the first rider.
Unit rider = mount.gameObject.GetComponentsInChildren<Unit>()[1];
Console.WriteLine($"李云龙 plays: {Playing(red["李云龙"])}; summoned {mount.unitBlueprint.Entity.Name} at {mount.transform.position} " +
    $"on team {mount.Team}, ridden by {rider.unitBlueprint.Entity.Name} with weapons: {Names(new[] { rider.unitBlueprint.RightWeapon, rider.unitBlueprint.LeftWeapon }.Where(w => w))}");

red["催逝员"].GetComponent<Unit>().data.healthHandler.Die();
Console.WriteLine($"催逝员 dies and plays: {Playing(red["催逝员"])}");
