/*
 * Reads the registered survivor's body prefab for its stats and skill list, then spawns a fresh
 * Surgeon through Host.StartRun with the command-line names as its loadout, and presses those same
 * names in order. Each name does two jobs: StartRun equips any variant it names in that variant's
 * slot, and the loop then looks for a slot whose current skill has that name. If two names come
 * from one family, only the one that comes later in that family's variants list stays equipped, so
 * the other is reported as skipped.
 */
using System;
using System.Linq;
using EntityStates.EvbenoSurgeon;
using RoR2;
using UnityEngine;

// The example: loads the plug-in, starts the game, prints the Surgeon, then presses the skills named on the command line
// against four monsters (three in a line ahead at 5, 10 and 15 m, one 40 m to the side) and prints what happened.
SurvivorDef survivor = Host.LoadGame();
CharacterBody prefabBody = survivor.bodyPrefab.GetComponent<CharacterBody>();
Console.WriteLine($"{prefabBody.baseNameToken} ({survivor.name}), colour {survivor.primaryColor}");
Console.WriteLine($"Health {prefabBody.baseMaxHealth} (+{prefabBody.levelMaxHealth}/level), regen {prefabBody.baseRegen} (+{prefabBody.levelRegen}/level), damage {prefabBody.baseDamage} (+{prefabBody.levelDamage}/level), armour {prefabBody.baseArmor}");
Console.WriteLine(survivor.descriptionToken);
var passive = survivor.bodyPrefab.GetComponent<SkillLocator>().passiveSkill;
Console.WriteLine($"\nPassive: {passive.skillNameToken}: {passive.skillDescriptionToken}");
foreach (GenericSkill slot in Host.Skills(survivor.bodyPrefab))
{
    Console.WriteLine($"\n{slot.skillFamily.name}:");
    foreach (var variant in slot.skillFamily.variants)
    {
        Console.WriteLine($" - {variant.skillDef.skillNameToken} ({variant.skillDef.baseRechargeInterval} s, {variant.skillDef.baseMaxStock} stocks): {variant.skillDef.skillDescriptionToken}");
    }
}

GameObject surgeon = Host.StartRun(args);
GameObject[] monsters = { Host.SpawnMonster(0f, 5f), Host.SpawnMonster(0f, 10f), Host.SpawnMonster(0f, 15f), Host.SpawnMonster(40f, 0f) };
foreach (string skillName in args)
{
    // This matches against the spawned body's current skills, not the family variants, so a
    // variant that isn't equipped is skipped just like a misspelt name.
    GenericSkill skill = Host.Skills(surgeon).FirstOrDefault(s => s.skillDef.skillName == skillName);
    if (skill == null)
    {
        Console.WriteLine($"\n{skillName} is no skill of the Surgeon's: skipped.");
        continue;
    }
    Console.WriteLine($"\n{skillName}: " + (Host.Press(surgeon, skill) ? "pressed" : "not ready"));
    // A monster that dies stays in this array, because Destroy only takes it out of the scene, so
    // it is still printed, with health 0.
    foreach (GameObject monster in monsters)
    {
        HealthComponent health = monster.GetComponent<HealthComponent>();
        string buffs = string.Join(", ", new[] { "Blinded", SurgeonSkill.LGAS_BUFF_NAME }.Where(b => health.body.HasBuff(BuffCatalog.FindBuffIndex(b))));
        Console.WriteLine($"  monster at {monster.transform.position.x} m side, {monster.transform.position.z} m ahead: health {health.health:0.##} of {health.fullHealth}"
            + $", buffs [{buffs}], last damage {health.lastDamageTaken?.damageType.ToString() ?? "none"}");
    }
    Console.WriteLine($"  Surgeon: health {surgeon.GetComponent<HealthComponent>().health:0.##}, special charges {surgeon.GetComponent<SkillLocator>().special.stock}");
}
