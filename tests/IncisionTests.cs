using EntityStates;
using EntityStates.EvbenoSurgeon;
using RoR2;
using UnityEngine;
using Xunit;

public class IncisionTests
{
    private static float Health(GameObject body) => body.GetComponent<HealthComponent>().health;

    [Fact]
    public void IncisionStreamsIntoTheNearestMonsterUntilItFallsChargingTheSpecialThenEnds()
    {
        GameObject surgeon = Host.StartRun("Incision");
        GameObject near = Host.SpawnMonster(0f, 5f), side = Host.SpawnMonster(40f, 0f);
        GenericSkill[] skills = Host.Skills(surgeon);
        Assert.True(Host.Press(surgeon, skills[0]));
        Assert.Equal(0f, Health(near));
        Assert.Equal(200f, Health(side));
        Assert.Equal(4, skills[3].stock);
    }

    [Fact]
    public void EachCutHitsOnlyTheNearestMonsterAndGrowsWithTheTimeItHits()
    {
        GameObject surgeon = Host.StartRun("Incision");
        GameObject near = Host.SpawnMonster(0f, 5f), behind = Host.SpawnMonster(0f, 10f);
        Assert.True(Host.Skills(surgeon)[0].ExecuteIfReady());
        EngineLoop.Step();
        Assert.Equal(197.5f, Health(near), 4);
        EngineLoop.Run(0.12f);
        Assert.Equal(197.5f - 10f * (0.25f + 0.015625f * 0.125f), Health(near), 4);
        Assert.Equal(200f, Health(behind));
    }

    [Fact]
    public void WithNothingAheadItEndsAfterTheEndLagThatFollowsItsFirstMiss()
    {
        GameObject surgeon = Host.StartRun("Incision");
        EntityStateMachine weapon = surgeon.GetComponent<EntityStateMachine>();
        Assert.True(Host.Skills(surgeon)[0].ExecuteIfReady());
        EngineLoop.Run(1.3f);
        Assert.IsType<SurgeonPrimaryBurst>(weapon.state);
        EngineLoop.Run(0.1f);
        Assert.IsType<Idle>(weapon.state);
    }
}
