using System;
using System.Linq;
using EntityStates.EvbenoSurgeon;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;

// The game's scene and catalogs are static, as in the game: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RegistrationTests
{
    [Fact]
    public void AwakeAndBodyCatalogInitRegisterTheSurgeonItsSkillsAndItsDebuff()
    {
        SurvivorDef survivor = Host.LoadGame();
        GameObject prefab = BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex("SurgeonBody"));
        CharacterBody body = prefab.GetComponent<CharacterBody>();
        body.baseNameToken = "renamed";
        BodyCatalog.Init();
        Assert.Equal("Surgeon", body.baseNameToken);
        Assert.Equal(new[] { 120f, 36f, 10f, 2f }, new[] { body.baseMaxHealth, body.levelMaxHealth, body.baseDamage, body.levelDamage });
        Assert.Same(Resources.Load<GameObject>("prefabs/crosshair/standardcrosshair"), body.crosshairPrefab);

        Assert.Same(prefab, survivor.bodyPrefab);
        Assert.NotNull(survivor.displayPrefab);
        Assert.Equal(Color.red, survivor.primaryColor);
        Assert.StartsWith("The Surgeon is a survivor", survivor.descriptionToken);
        SkillLocator.PassiveSkill passive = prefab.GetComponent<SkillLocator>().passiveSkill;
        Assert.True(passive.enabled);
        Assert.Equal("Blood Bank", passive.skillNameToken);
        Assert.StartsWith("Landing hits", passive.skillDescriptionToken);

        GameObject mage = Resources.Load<GameObject>("prefabs/characterbodies/magebody");
        var expected = new[]
        {
            new[] { ("Lacerate", typeof(SurgeonPrimaryShotgun), SurgeonPrimaryShotgun.DESCRIPTION, .75f, 5), ("Incision", typeof(SurgeonPrimaryBurst), SurgeonPrimaryBurst.DESCRIPTION, 0f, 1) },
            new[] { ("Laughing Gas", typeof(SurgeonSecondaryGas), SurgeonSecondaryGas.DESCRIPTION, 18f, 1) },
            new[] { ("Transfusion", typeof(SurgeonUtility), SurgeonUtility.DESCRIPTION, 10f, 1) },
            new[] { ("The Sanguinator", typeof(SurgeonSpecialBeam), SurgeonSpecialBeam.DESCRIPTION, 25f, 10000), ("Blood Bath", typeof(SurgeonSpecialBlast), SurgeonSpecialBlast.DESCRIPTION, 25f, 10000) }
        };
        GenericSkill[] slots = Host.Skills(prefab), mageSlots = Host.Skills(mage);
        for (int slot = 0; slot < 4; slot++)
        {
            var variants = slots[slot].skillFamily.variants;
            Assert.Equal(expected[slot], variants.Select(v => (v.skillDef.skillNameToken, v.skillDef.activationState.stateType, v.skillDef.skillDescriptionToken, v.skillDef.baseRechargeInterval, v.skillDef.baseMaxStock)));
            for (int i = 0; i < variants.Length; i++)
            {
                Assert.Same(mageSlots[slot].skillFamily.variants[i].skillDef.icon, variants[i].skillDef.icon);
                Assert.Contains(variants[i].skillDef, LoadoutAPI.skillDefs);
            }
            Assert.DoesNotContain(mageSlots[slot].skillFamily, LoadoutAPI.skillFamilies);
        }
        Assert.NotEqual(BuffIndex.None, BuffCatalog.FindBuffIndex("Laughing Gassed"));
    }
}
