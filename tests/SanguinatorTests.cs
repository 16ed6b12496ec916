using RoR2;
using UnityEngine;
using Xunit;

public class SanguinatorTests
{
    private static HealthComponent Health(GameObject body) => body.GetComponent<HealthComponent>();

    [Fact]
    public void HeldTheSanguinatorSpendsEveryChargeOnGrowingShotsAtTheNearestMonster()
    {
        GameObject surgeon = Host.StartRun("The Sanguinator");
        GameObject near = Host.SpawnMonster(0f, 5f), behind = Host.SpawnMonster(0f, 10f);
        GenericSkill special = Host.Skills(surgeon)[3];
        special.stock = 4;
        Assert.True(Host.Press(surgeon, special));
        Assert.Equal(200f - (30f + 31.25f + 32.5f + 33.75f), Health(near).health, 3);
        Assert.Equal(200f, Health(behind).health);
        Assert.Equal(0, special.stock);
    }

    [Fact]
    public void ReleasedAtOnceItFiresOneShotAndKeepsTheRestAndWithNoChargeTheKeyDoesNothing()
    {
        GameObject surgeon = Host.StartRun("The Sanguinator");
        GameObject monster = Host.SpawnMonster(0f, 5f);
        GenericSkill special = Host.Skills(surgeon)[3];
        special.stock = 4;
        Assert.True(Host.Press(surgeon, special, false));
        Assert.Equal(170f, Health(monster).health, 3);
        Assert.Equal(3, special.stock);

        special.stock = 0;
        Assert.False(Host.Press(surgeon, special));
        Assert.Equal(170f, Health(monster).health, 3);
    }

    [Fact]
    public void ShotsAfterTheSixthStun()
    {
        foreach (int charges in new[] { 6, 7 })
        {
            GameObject surgeon = Host.StartRun("The Sanguinator");
            GameObject monster = Host.SpawnMonster(0f, 5f);
            Health(monster).health = 1000f;
            GenericSkill special = Host.Skills(surgeon)[3];
            special.stock = charges;
            Host.Press(surgeon, special);
            Assert.Equal(charges == 7 ? DamageType.Stun1s : DamageType.Generic, Health(monster).lastDamageTaken.damageType);
        }
    }
}
