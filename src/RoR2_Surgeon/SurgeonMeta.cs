/*
 * Registers a playable survivor built from a clone of the mage body prefab, plus one stackable
 * debuff. Awake adds the debuff first, then RegisterSurgeon clones the body and display prefabs,
 * replaces their skills, sets base stats and adds the survivor. RegisterSurgeonSkills builds each
 * slot by calling RegisterSkill once per variant and handing the results to RegisterSkillFamily,
 * which swaps the new family into the slot. Icons are copied from the clone's existing variants,
 * so those variants must be read before the slot is replaced.
 */
using BepInEx;
using System;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using System.Collections.Generic;
using R2API;
using R2API.Utils;
using EntityStates;
using EntityStates.EvbenoSurgeon;

namespace RoR2_Surgeon
{
    /// <summary>
    /// Asks R2API to load the four submodules this class calls: SurvivorAPI, PrefabAPI, LoadoutAPI
    /// and ItemAPI.
    /// </summary>
    [R2APISubmoduleDependency(nameof(SurvivorAPI), nameof(PrefabAPI), nameof(LoadoutAPI), nameof(ItemAPI))]
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin("com.Evneno.Surgeon", "The Surgeon", "1.2.0")]
    public class SurgeonMeta : BaseUnityPlugin
    {
        private const string CHAR_NAME = "Surgeon";
        private const string CHAR_CROSSHAIR = "prefabs/crosshair/standardcrosshair";
        private const string PASSIVE_NAME = "Blood Bank";
        private const string PASSIVE_DESCRIPTION = "Landing hits with any Primary, or healing over full with Transfusion, will charge Special. The higher your level, the more they can charge it.";
        /// <summary>
        /// Placeholders {0} to {5} are filled, in order, from the six skill NAME constants, so
        /// reordering the arguments changes which skill each bullet names. It is static readonly
        /// rather than const because string.Format runs when the type is initialized.
        /// </summary>
        private static readonly string CHAR_DESCRIPTION = string.Format("The Surgeon is a survivor who overcomes their low base damage by manipulating the cooldown of their powerful Special." + "\n\n"
                                                 + " - {0} is stronger against groups and weak enemies, whereas {1} is stronger against single high-health enemies." + "\n\n"
                                                 + " - {2} increases both the damage output and recharge rate of Special, making it critical to maintaining momentum in a fight." + "\n\n"
                                                 + " - {3}'s healing will leave you with more HP after taking damage than it would if you weren't hit at all. Try to use it just before a big attack - but be mindful of its cooldown." + "\n\n"
                                                 + " - Both specials become more powerful if many charges are consumed at once - {4}'s damage increases, whereas {5}'s range increases.",
                                                 SurgeonPrimaryShotgun.NAME, SurgeonPrimaryBurst.NAME, SurgeonSecondaryGas.NAME, SurgeonUtility.NAME, SurgeonSpecialBeam.NAME, SurgeonSpecialBlast.NAME);
        private static readonly Color CHAR_COLOR = Color.red;
        /// <summary>
        /// Base values apply at the start and the level values are the per-level increments
        /// assigned to the body below.
        /// </summary>
        public const float HEALTH_BASE = 120f, HEALTH_LEVEL = 36f;
        public const float REGEN_BASE = 0.5f, REGEN_LEVEL = 0.1f;
        public const float DAMAGE_BASE = 10f, DAMAGE_LEVEL = 2f;
        public const float ARMOR = 0f;

        public void Awake()
        {
            // Status effect registering 
            var gasDef = new BuffDef()
            {
                buffColor = Color.Lerp(Color.green, Color.white, 0.5f),
                canStack = true,
                eliteIndex = EliteIndex.None,
                iconPath = "textures/itemicons/texMaskIcon",
                isDebuff = true,
                name = "Laughing Gassed"
            };
            // The same name is given both to the BuffDef and to the CustomBuff wrapper that
            // ItemAPI registers.
            var laughingGassedCustomDebuff = new CustomBuff("Laughing Gassed", gasDef);
            ItemAPI.Add(laughingGassedCustomDebuff);

            // Setup survivor stuff
            RegisterSurgeon();
        }

        private void RegisterSurgeon()
        {
            // The body clone keeps PrefabAPI's default registration, while the display clone
            // passes false because it is only shown in menus. "SurgeonBody" is also the lookup key
            // used in the BodyCatalog hook below.
            GameObject surgeonPrefab = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/characterbodies/magebody"), "SurgeonBody");

            GameObject surgeonDisplay = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/characterdisplays/magedisplay"), "SurgeonDisplay", false);
            // Runs on the clone, so the mage's own prefab and skills are left untouched.
            RegisterSurgeonSkills(surgeonPrefab);

            CharacterBody prefabBody = surgeonPrefab.GetComponentInChildren<CharacterBody>();
            // The lambda captures the clone and adds it whenever the catalog collects extra
            // entries, so the body gets its own body index.
            BodyCatalog.getAdditionalEntries += (List<GameObject> list) =>
            {
                list.Add(surgeonPrefab);
            };
            prefabBody.baseNameToken = CHAR_NAME;
            prefabBody.crosshairPrefab = Resources.Load<GameObject>(CHAR_CROSSHAIR);
            prefabBody.baseMaxHealth = HEALTH_BASE;
            prefabBody.levelMaxHealth = HEALTH_LEVEL;
            prefabBody.baseRegen = REGEN_BASE;
            prefabBody.levelRegen = REGEN_LEVEL;
            prefabBody.baseDamage = DAMAGE_BASE;
            prefabBody.levelDamage = DAMAGE_LEVEL;
            prefabBody.baseArmor = ARMOR;

            SurvivorDef survivorDef = new SurvivorDef
            {
                name = "SURGEON_BODY",
                unlockableName = CHAR_NAME,
                descriptionToken = CHAR_DESCRIPTION,
                primaryColor = CHAR_COLOR,
                bodyPrefab = surgeonPrefab,
                displayPrefab = surgeonDisplay,
            };

            SurvivorAPI.AddSurvivor(survivorDef);
            // After the original Init fills the catalog, the body is found again by its clone name
            // and its name token is reapplied. The string must match the name given to
            // InstantiateClone above.
            On.RoR2.BodyCatalog.Init += (orig) =>
            {
                orig();
                int bodyIndex = BodyCatalog.FindBodyIndex("SurgeonBody");
                var prefab = BodyCatalog.GetBodyPrefab(bodyIndex);
                var component = prefab.GetComponent<CharacterBody>();
                component.baseNameToken = CHAR_NAME;
            };
        }

        private void RegisterSurgeonSkills(GameObject charPrefab)
        {
            // At this point the locator's slots still hold the mage's skill families, which the
            // RegisterSkill calls read as icon templates.
            SkillLocator skillLocator = charPrefab.GetComponentInChildren<SkillLocator>();

            skillLocator.passiveSkill.enabled = true;
            skillLocator.passiveSkill.skillNameToken = PASSIVE_NAME;
            skillLocator.passiveSkill.skillDescriptionToken = PASSIVE_DESCRIPTION;

            // Arguments are evaluated before RegisterSkillFamily runs, so variants[0] and
            // variants[1] still come from the mage family. The four booleans are, in order,
            // canceledBySprinting, isCombatSkill, mustKeyPress and noSprint. Burst passes no
            // cooldown, so it gets a cooldown of 0 and one stock.
            RegisterSkillFamily("surgonPrimaries", skillLocator.primary,
                RegisterSkill(SurgeonPrimaryShotgun.NAME, SurgeonPrimaryShotgun.DESCRIPTION, skillLocator.primary.skillFamily.variants[0].skillDef, typeof(SurgeonPrimaryShotgun), InterruptPriority.Any, false, true, false, true, SurgeonPrimaryShotgun.COOLDOWN, SurgeonPrimaryShotgun.MAX_STOCKS),
                RegisterSkill(SurgeonPrimaryBurst.NAME, SurgeonPrimaryBurst.DESCRIPTION, skillLocator.primary.skillFamily.variants[1].skillDef, typeof(SurgeonPrimaryBurst), InterruptPriority.Any, false, true, false, true));

            // This is the only skill registered with mustKeyPress set, and it has a single stock.
            RegisterSkillFamily("surgeonSecondaries", skillLocator.secondary,
                RegisterSkill(SurgeonSecondaryGas.NAME, SurgeonSecondaryGas.DESCRIPTION, skillLocator.secondary.skillFamily.variants[0].skillDef, typeof(SurgeonSecondaryGas), InterruptPriority.Skill, false, true, true, false, SurgeonSecondaryGas.COOLDOWN, 1));

            // Utility is neither a combat skill nor blocked by sprinting. It uses the default
            // single stock.
            RegisterSkillFamily("surgeonUtilities", skillLocator.utility,
                RegisterSkill(SurgeonUtility.NAME, SurgeonUtility.DESCRIPTION, skillLocator.utility.skillFamily.variants[0].skillDef, typeof(SurgeonUtility), InterruptPriority.Skill, false, false, false, false, SurgeonUtility.COOLDOWN));

            // Both specials share the cooldown and stock limits from SurgeonSkill and use Pain
            // priority.
            RegisterSkillFamily("surgeonSpecials", skillLocator.special,
                RegisterSkill(SurgeonSpecialBeam.NAME, SurgeonSpecialBeam.DESCRIPTION, skillLocator.special.skillFamily.variants[0].skillDef, typeof(SurgeonSpecialBeam), InterruptPriority.Pain, false, true, false, true, SurgeonSkill.SPECIAL_COOLDOWN, SurgeonSkill.SPECIAL_MAX_STOCKS),
                RegisterSkill(SurgeonSpecialBlast.NAME, SurgeonSpecialBlast.DESCRIPTION, skillLocator.special.skillFamily.variants[1].skillDef, typeof(SurgeonSpecialBlast), InterruptPriority.Pain, false, true, false, true, SurgeonSkill.SPECIAL_COOLDOWN, SurgeonSkill.SPECIAL_MAX_STOCKS));
        }

        /// <summary>
        /// Builds a fresh SkillDef that takes only its icon and restock behaviour from template.
        /// Everything else comes from the parameters or from fixed values.
        /// </summary>
        private SkillDef RegisterSkill(string skillName, string skillDescription, SkillDef template, Type skillType, InterruptPriority interruptPrio,
            bool canceledBySprinting, bool isCombatSkill, bool mustKeyPress, bool noSprint, float cooldown = 0f, int maxStocks = 1, bool beginCooldownOnSkillEnd = true, bool isBullets = false)
        {
            SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();

            skillDef.activationState = new SerializableEntityStateType(skillType);
            skillDef.skillName = skillName;
            skillDef.skillNameToken = skillName;
            skillDef.skillDescriptionToken = skillDescription;

            skillDef.interruptPriority = interruptPrio;

            skillDef.baseMaxStock = maxStocks;
            skillDef.baseRechargeInterval = cooldown;

            skillDef.beginSkillCooldownOnSkillEnd = beginCooldownOnSkillEnd;

            skillDef.canceledFromSprinting = canceledBySprinting;
            skillDef.isCombatSkill = isCombatSkill;
            skillDef.mustKeyPress = mustKeyPress;
            skillDef.noSprint = noSprint;
            skillDef.isBullets = isBullets;

            // Every skill built here runs on the "Weapon" state machine.
            skillDef.activationStateMachineName = "Weapon";
            skillDef.icon = template.icon;
            skillDef.fullRestockOnAssign = template.fullRestockOnAssign;

            skillDef.rechargeStock = 1;
            // A skill without a cooldown needs no stock to fire. For example, Burst passes no
            // cooldown, so 0f gives requiredStock 0, while Gas passes its COOLDOWN and needs 1
            // stock.
            skillDef.requiredStock = cooldown == 0f ? 0 : 1;
            skillDef.shootDelay = 0f;
            skillDef.stockToConsume = 1;

            // Registers both the entity state type and the def with LoadoutAPI.
            LoadoutAPI.AddSkill(skillType);
            LoadoutAPI.AddSkillDef(skillDef);

            return skillDef;
        }

        /// <summary>
        /// The order of skills sets the order of the variants, and defaultVariantIndex 0 makes the
        /// first skill passed the default.
        /// </summary>
        private void RegisterSkillFamily(string familyName, GenericSkill locatorCategory, params SkillDef[] skills)
        {
            SkillFamily skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
            skillFamily.defaultVariantIndex = 0;

            SkillFamily.Variant[] variants = new SkillFamily.Variant[skills.Length];
            for (int i = 0; i < skills.Length; i++)
            {
                variants[i] = new SkillFamily.Variant
                {
                    skillDef = skills[i],
                    unlockableName = "",
                    viewableNode = new ViewablesCatalog.Node(skills[i].skillNameToken, false, null)
                };
            }
            skillFamily.variants = variants;
            skillFamily.name = familyName;
            LoadoutAPI.AddSkillFamily(skillFamily);

            // We need to set the locator's skill family to the one we just made using reflection.
            locatorCategory.SetFieldValue("_skillFamily", skillFamily);
        }
    }
}
