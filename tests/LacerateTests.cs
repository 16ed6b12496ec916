using EntityStates.EvbenoSurgeon;
using RoR2;
using UnityEngine;
using Xunit;

public class LacerateTests
{
    private static float Health(GameObject body) => body.GetComponent<HealthComponent>().health;

    [Fact]
    public void LacerateCutsEveryMonsterInLineAndChargesTheEmptiedSpecial()
    {
        GameObject surgeon = Host.StartRun("Lacerate");
        GameObject[] line = { Host.SpawnMonster(0f, 5f), Host.SpawnMonster(0f, 10f), Host.SpawnMonster(0f, 15f) };
        GameObject far = Host.SpawnMonster(40f, 0f);
        GenericSkill[] skills = Host.Skills(surgeon);
        Assert.True(Host.Press(surgeon, skills[0]));
        Assert.All(line, m => Assert.Equal(177.5f, Health(m), 3));
        Assert.All(line, m => Assert.Equal(DamageType.BleedOnHit, m.GetComponent<HealthComponent>().lastDamageTaken.damageType));
        Assert.Equal(200f, Health(far));
        Assert.Equal(4, skills[0].stock);
        Assert.Equal(1, skills[3].stock);
    }

    [Fact]
    public void StocksAndAttackSpeedMakeMoreCutsAndTheLastStockIsCountedButNotGivenBack()
    {
        GameObject surgeon = Host.StartRun("Lacerate");
        GameObject monster = Host.SpawnMonster(0f, 5f);
        GenericSkill primary = Host.Skills(surgeon)[0];
        primary.stock = 1;
        Host.Press(surgeon, primary);
        Assert.Equal(192.5f, Health(monster), 3);
        Assert.Equal(0, primary.stock);
        Assert.False(primary.ExecuteIfReady());

        surgeon = Host.StartRun("Lacerate");
        monster = Host.SpawnMonster(0f, 5f);
        surgeon.GetComponent<CharacterBody>().baseAttackSpeed = 2f;
        Host.Press(surgeon, Host.Skills(surgeon)[0]);
        Assert.Equal(200f - 9 * 5f, Health(monster), 3);
    }

    [Fact]
    public void GassedMonstersChargeMoreAHitAPartlyChargedSpecialIsNotResetAndAlliesChargeNothing()
    {
        GameObject surgeon = Host.StartRun("Lacerate");
        GameObject monster = Host.SpawnMonster(0f, 5f);
        monster.GetComponent<CharacterBody>().AddBuff(BuffCatalog.FindBuffIndex(SurgeonSkill.LGAS_BUFF_NAME));
        GenericSkill[] skills = Host.Skills(surgeon);
        skills[3].stock = 2;
        Host.Press(surgeon, skills[0]);
        Assert.Equal(3, skills[3].stock);//0.9 x (5 + 3 x 5) x 2.5 = 45 s; ungassed, 5 hits give 11.25 s

        surgeon = Host.StartRun("Lacerate");
        GameObject ally = Host.SpawnMonster(0f, 5f, TeamIndex.Player);
        Host.Press(surgeon, Host.Skills(surgeon)[0]);
        Assert.Equal(200f, Health(ally));
        Assert.Equal(0, Host.Skills(surgeon)[3].stock);
    }

    [Fact]
    public void AnotherPrimaryPressInterruptsOnlyAfterAQuarterSecond()
    {
        GenericSkill primary = Host.Skills(Host.StartRun("Lacerate"))[0];
        Assert.True(primary.ExecuteIfReady());
        EngineLoop.Run(0.1f);
        Assert.False(primary.ExecuteIfReady());
        EngineLoop.Run(0.2f);
        Assert.True(primary.ExecuteIfReady());
        Assert.Equal(3, primary.stock);
    }
}
