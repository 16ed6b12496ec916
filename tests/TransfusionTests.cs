using RoR2;
using UnityEngine;
using Xunit;

public class TransfusionTests
{
    [Fact]
    public void TransfusionHealsThreeSixteenthsOfMaxHealthOverTwoAndAHalfSeconds()
    {
        GameObject surgeon = Host.StartRun();
        HealthComponent health = surgeon.GetComponent<HealthComponent>();
        health.health = 60f;
        Assert.True(Host.Press(surgeon, Host.Skills(surgeon)[2]));
        Assert.Equal(82.5f, health.health, 3);
    }

    [Fact]
    public void DamageTakenDuringItIsStoredHalfAgainAndHealedBackAQuarterATick()
    {
        GameObject surgeon = Host.StartRun();
        HealthComponent health = surgeon.GetComponent<HealthComponent>();
        health.health = 60f;
        Assert.True(Host.Skills(surgeon)[2].ExecuteIfReady());
        EngineLoop.Run(1f);
        health.TakeDamage(new DamageInfo { damage = 20f });
        EngineLoop.Run(2f);
        Assert.Equal(82.5f - 20f + 30f * (1f - 0.75f * 0.75f * 0.75f * 0.75f * 0.75f), health.health, 3);//Five ticks follow the hit
    }

    [Theory]
    [InlineData(1f, false, 4)]//125 s of overhealing, capped at 4 charges a level
    [InlineData(2f, false, 5)]
    [InlineData(1f, true, 0)]//CrippleWard: 2.5 s
    public void OverhealingChargesTheSpecialUpToFourChargesALevelAndCrippleWardCutsIt(float level, bool crippleWard, int charges)
    {
        GameObject surgeon = Host.StartRun();
        CharacterBody body = surgeon.GetComponent<CharacterBody>();
        body.level = level;
        surgeon.GetComponent<HealthComponent>().health = body.maxHealth;
        if (crippleWard) body.AddBuff(BuffIndex.CrippleWard);
        Host.Press(surgeon, Host.Skills(surgeon)[2]);
        Assert.Equal(charges, Host.Skills(surgeon)[3].stock);
    }
}
