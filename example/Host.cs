using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2_Surgeon;
using UnityEngine;

// The game's and BepInEx's part, played plainly on the stand-in: loads the plug-in, starts the game and runs,
// spawns bodies and presses skills.
public static class Host
{
    private static SurvivorDef surgeon;
    private static readonly List<GameObject> spawned = new List<GameObject>();

    // Loads SurgeonMeta as BepInEx does (its Awake runs) and starts the game once; returns the survivor it registered.
    public static SurvivorDef LoadGame()
    {
        if (surgeon == null)
        {
            new GameObject("BepInEx_Manager").AddComponent<SurgeonMeta>();
            BodyCatalog.Init();
            surgeon = SurvivorAPI.survivors.First(s => s.name == "SURGEON_BODY");
        }
        return surgeon;
    }

    public static GenericSkill[] Skills(GameObject body)
    {
        SkillLocator skillLocator = body.GetComponent<SkillLocator>();
        return new[] { skillLocator.primary, skillLocator.secondary, skillLocator.utility, skillLocator.special };
    }

    // A new run: the last run's bodies leave the scene, and the Surgeon spawns at the origin, facing forward,
    // with the variants named in its loadout.
    public static GameObject StartRun(params string[] loadout)
    {
        foreach (GameObject body in spawned) Object.Destroy(body);
        spawned.Clear();
        Spawn(new GameObject("Run")).AddComponent<Run>();
        GameObject surgeonBody = Spawn(Object.Instantiate(LoadGame().bodyPrefab));
        foreach (GenericSkill skill in Skills(surgeonBody))
        {
            foreach (var variant in skill.skillFamily.variants.Where(v => loadout.Contains(v.skillDef.skillName))) skill.SetBaseSkill(variant.skillDef);
        }
        return surgeonBody;
    }

    public static GameObject SpawnMonster(float x, float z, TeamIndex team = TeamIndex.Monster)
    {
        GameObject monster = Spawn(Object.Instantiate(Resources.Load<GameObject>("prefabs/characterbodies/lemurianbody")));
        monster.transform.position = new Vector3(x, 0f, z);
        monster.GetComponent<TeamComponent>().teamIndex = team;
        return monster;
    }

    private static GameObject Spawn(GameObject body)
    {
        spawned.Add(body);
        return body;
    }

    // Presses the skill's key, held for the special unless told otherwise, then advances the game until the Weapon
    // machine is idle and no coroutine runs; says whether the press started the skill.
    public static bool Press(GameObject body, GenericSkill skill, bool holdSpecial = true)
    {
        InputBankTest inputBank = body.GetComponent<InputBankTest>();
        inputBank.skill4.down = holdSpecial && skill == body.GetComponent<SkillLocator>().special;
        bool started = skill.ExecuteIfReady();
        EntityStateMachine weapon = body.GetComponent<EntityStateMachine>();
        for (int step = 0; step < 6000 && (!(weapon.state is Idle) || EngineLoop.runningCoroutines > 0); step++) EngineLoop.Step();
        inputBank.skill4.down = false;
        return started;
    }
}
