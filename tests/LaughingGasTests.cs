using EntityStates.EvbenoSurgeon;
using RoR2;
using UnityEngine;
using Xunit;

public class LaughingGasTests
{
    private static float Health(GameObject body) => body.GetComponent<HealthComponent>().health;

    private static int[] Debuffs(GameObject body)
    {
        CharacterBody characterBody = body.GetComponent<CharacterBody>();
        return new[] { characterBody.GetBuffCount(BuffIndex.Blinded), characterBody.GetBuffCount(BuffCatalog.FindBuffIndex(SurgeonSkill.LGAS_BUFF_NAME)) };
    }

    [Fact]
    public void LaughingGasDamagesMonstersLessFurtherOutAndLiftsItsDebuffsWhenTheCloudEnds()
    {
        GameObject surgeon = Host.StartRun();
        GameObject[] monsters = { Host.SpawnMonster(0f, 5f), Host.SpawnMonster(0f, 10f), Host.SpawnMonster(0f, 15f), Host.SpawnMonster(40f, 0f) };
        Assert.True(Host.Press(surgeon, Host.Skills(surgeon)[1]));
        float[] expected = { 140f, 155f, 170f, 200f };
        for (int i = 0; i < monsters.Length; i++) Assert.Equal(expected[i], Health(monsters[i]), 3);
        Assert.All(monsters, m => Assert.Equal(new[] { 0, 0 }, Debuffs(m)));
    }

    [Fact]
    public void EachMonsterWithin25mIsBlindedAndGassedOnceWhileTheCloudLasts()
    {
        GameObject surgeon = Host.StartRun();
        GameObject inside = Host.SpawnMonster(0f, 24f), outside = Host.SpawnMonster(0f, 26f);
        Assert.True(Host.Skills(surgeon)[1].ExecuteIfReady());
        EngineLoop.Run(3f);
        Assert.Equal(new[] { 1, 1 }, Debuffs(inside));
        Assert.Equal(new[] { 0, 0 }, Debuffs(outside));
        EngineLoop.Run(6f);
        Assert.Equal(new[] { 0, 0 }, Debuffs(inside));
        Assert.Equal(200f - 75f / 25f, Health(inside), 3);
        Assert.Equal(200f, Health(outside));
    }

    [Fact]
    public void OnlyTheEarlyPulsesStunNoneKillsAndAlliesAndTheSurgeonAreSpared()
    {
        GameObject surgeon = Host.StartRun();
        GameObject monster = Host.SpawnMonster(0f, 5f), ally = Host.SpawnMonster(5f, 0f, TeamIndex.Player);
        HealthComponent monsterHealth = monster.GetComponent<HealthComponent>();
        monsterHealth.health = 1f;
        Assert.True(Host.Skills(surgeon)[1].ExecuteIfReady());
        EngineLoop.Run(1.4f);
        Assert.Equal(DamageType.NonLethal | DamageType.BypassArmor | DamageType.CrippleOnHit | DamageType.BleedOnHit | DamageType.Stun1s, monsterHealth.lastDamageTaken.damageType);
        EngineLoop.Run(8f);
        Assert.False(monsterHealth.lastDamageTaken.damageType.HasFlag(DamageType.Stun1s));
        Assert.Equal(1f, monsterHealth.health);
        Assert.Equal(200f, Health(ally));
        Assert.Null(ally.GetComponent<HealthComponent>().lastDamageTaken);
        Assert.Equal(120f, Health(surgeon));
    }
}
