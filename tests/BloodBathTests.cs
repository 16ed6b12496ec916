using RoR2;
using UnityEngine;
using Xunit;

public class BloodBathTests
{
    private static float Health(GameObject body) => body.GetComponent<HealthComponent>().health;

    [Fact]
    public void HeldBloodBathSpendsEveryChargeOnOneBlastOverTheMonstersWithin25m()
    {
        GameObject surgeon = Host.StartRun("Blood Bath");
        GameObject[] line = { Host.SpawnMonster(0f, 5f), Host.SpawnMonster(0f, 10f), Host.SpawnMonster(0f, 15f) };
        GameObject side = Host.SpawnMonster(40f, 0f);
        GenericSkill special = Host.Skills(surgeon)[3];
        special.stock = 4;
        Assert.True(Host.Press(surgeon, special));
        Assert.All(line, m => Assert.Equal(150f, Health(m), 3));
        Assert.Equal(DamageType.BleedOnHit | DamageType.Stun1s, line[0].GetComponent<HealthComponent>().lastDamageTaken.damageType);
        Assert.Equal(200f, Health(side));
        Assert.Equal(0, special.stock);
    }

    [Fact]
    public void NineChargesMakeTwoBlastsAndTheSecondReachesFurther()
    {
        GameObject surgeon = Host.StartRun("Blood Bath");
        GameObject near = Host.SpawnMonster(0f, 5f), far = Host.SpawnMonster(0f, 30f);
        GenericSkill special = Host.Skills(surgeon)[3];
        special.stock = 9;
        Host.Press(surgeon, special);
        Assert.Equal(200f - 2 * 56.25f, Health(near), 3);
        Assert.Equal(200f - 56.25f, Health(far), 3);
    }

    [Fact]
    public void ReleasedAtOnceTheChargeThePressTookMakesOneSmallBlast()
    {
        GameObject surgeon = Host.StartRun("Blood Bath");
        GameObject monster = Host.SpawnMonster(0f, 5f);
        GenericSkill special = Host.Skills(surgeon)[3];
        special.stock = 4;
        Host.Press(surgeon, special, false);
        Assert.Equal(187.5f, Health(monster), 3);
        Assert.Equal(3, special.stock);
    }
}
