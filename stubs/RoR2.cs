// Stand-in for Risk of Rain 2 itself (RoR2, RoR2.Skills, EntityStates), not the game: the bodies, skills, entity states,
// attacks and catalogs that the mod calls, working plainly. Networking, animation, effects, items, stun, bleed, cripple
// and armour are the game's and are not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex
    {
        Neutral,
        Player,
        Monster
    }

    public enum BuffIndex
    {
        None = -1,
        Blinded,
        CrippleWard
    }

    public enum EliteIndex
    {
        None = -1
    }

    [Flags]
    public enum DamageType
    {
        Generic = 0,
        NonLethal = 1,
        BypassArmor = 2,
        Stun1s = 4,
        BleedOnHit = 8,
        CrippleOnHit = 16
    }

    public enum DamageColorIndex
    {
        Default,
        Heal,
        Poison
    }

    public struct ProcChainMask
    {
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 15 };
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public bool crit;
        public float damage, procCoefficient;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public Vector3 position;
        public ProcChainMask procChainMask;
    }

    public class BuffDef
    {
        public Color buffColor;
        public bool canStack, isDebuff;
        public EliteIndex eliteIndex;
        public string iconPath, name;
    }

    public static class BuffCatalog
    {
        private static readonly List<BuffDef> buffDefs = new List<BuffDef> { new BuffDef { name = "Blinded" }, new BuffDef { name = "CrippleWard" } };

        internal static BuffIndex Add(BuffDef buffDef)
        {
            buffDefs.Add(buffDef);
            return (BuffIndex)(buffDefs.Count - 1);
        }

        public static BuffIndex FindBuffIndex(string buffName) => (BuffIndex)buffDefs.FindIndex(b => b.name == buffName);
    }

    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken;
        public GameObject crosshairPrefab;
        public float baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseDamage, levelDamage, baseArmor, baseCrit, baseAttackSpeed = 1f;
        public float level = 1f;
        private Dictionary<BuffIndex, int> buffCounts;

        public SkillLocator skillLocator { get; private set; }
        public float maxHealth => baseMaxHealth + levelMaxHealth * (level - 1f);
        public float damage => baseDamage + levelDamage * (level - 1f);
        /// <summary>
        /// Attack speed and crit stay at their base values here, whatever the level. In the game,
        /// CharacterBody.RecalculateStats adds per-level growth to both, as it does to health and
        /// damage.
        /// </summary>
        public float attackSpeed => baseAttackSpeed;
        public float crit => baseCrit;

        private void Awake()
        {
            skillLocator = GetComponent<SkillLocator>();
            buffCounts = new Dictionary<BuffIndex, int>();
        }

        public void AddBuff(BuffIndex buffType) => buffCounts[buffType] = GetBuffCount(buffType) + 1;

        public void RemoveBuff(BuffIndex buffType)
        {
            if (HasBuff(buffType)) buffCounts[buffType]--;
        }

        public bool HasBuff(BuffIndex buffType) => GetBuffCount(buffType) > 0;

        public int GetBuffCount(BuffIndex buffType) => buffCounts.TryGetValue(buffType, out int count) ? count : 0;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public DamageInfo lastDamageTaken;//Stand-in: kept so a run can show the damage type of the last hit
        public CharacterBody body { get; private set; }
        public float fullHealth => body.maxHealth;
        /// <summary>
        /// Shield is fixed at zero in this stub, so combinedHealth always equals health. The game's
        /// HealthComponent keeps a shield that refills up to the body's maxShield.
        /// </summary>
        public float shield => 0f;
        public float fullShield => 0f;
        public float combinedHealth => health + shield;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            health = fullHealth;
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (health <= 0f) return;
            float damage = damageInfo.crit ? damageInfo.damage * 2f : damageInfo.damage;
            float floor = (damageInfo.damageType & DamageType.NonLethal) != 0 ? Mathf.Min(1f, health) : 0f;
            health = Mathf.Max(floor, health - damage);
            lastDamageTaken = damageInfo;
            if (health <= 0f) UnityEngine.Object.Destroy(gameObject);
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            float healed = Mathf.Max(0f, Mathf.Min(amount, fullHealth - health));
            health += healed;
            return healed;
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public TeamIndex teamIndex => healthComponent.GetComponent<TeamComponent>().teamIndex;
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
        }

        public ButtonState skill4;
        public Vector3 aimDirection = Vector3.forward;
        public Vector3 aimOrigin => transform.position;
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }

    public class GenericSkill : MonoBehaviour
    {
        private SkillFamily _skillFamily = null;//Set through reflection, by the game's assets and by the mod
        private float rechargeStopwatch;

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef skillDef { get; private set; }
        public int stock { get; set; }
        public int maxStock => skillDef.baseMaxStock;
        public float cooldownRemaining => stock < maxStock ? skillDef.baseRechargeInterval - rechargeStopwatch : 0f;
        private EntityStateMachine stateMachine => gameObject.GetComponents<EntityStateMachine>().First(m => m.customName == skillDef.activationStateMachineName);

        private void Awake() => SetBaseSkill(skillFamily.variants[skillFamily.defaultVariantIndex].skillDef);

        private void FixedUpdate()
        {
            if (!skillDef.beginSkillCooldownOnSkillEnd || stateMachine.state.GetType() != skillDef.activationState.stateType) RunRecharge(Time.fixedDeltaTime);
        }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            skillDef = newSkillDef;
            rechargeStopwatch = 0f;
            if (skillDef.fullRestockOnAssign) stock = skillDef.baseMaxStock;
        }

        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) return;
            rechargeStopwatch += dt;
            while (stock < maxStock && rechargeStopwatch >= skillDef.baseRechargeInterval)
            {
                rechargeStopwatch -= skillDef.baseRechargeInterval;
                stock = Math.Min(maxStock, stock + skillDef.rechargeStock);
            }
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }

        public void DeductStock(int count) => stock = Math.Max(0, stock - count);

        public void AddOneStock() => stock++;

        public void RemoveAllStocks() => stock = 0;

        // The key press: the skill's state starts when there is stock enough and it may interrupt the machine's state.
        public bool ExecuteIfReady()
        {
            EntityStateMachine machine = stateMachine;
            if (stock < skillDef.requiredStock || machine.state.GetMinimumInterruptPriority() > skillDef.interruptPriority) return false;
            DeductStock(skillDef.stockToConsume);
            machine.SetNextState((EntityState)Activator.CreateInstance(skillDef.activationState.stateType));
            return true;
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public EntityState state { get; private set; }

        /// <summary>
        /// Every machine starts in Idle and returns to Idle here. The game's machine uses its
        /// serialized initialStateType and mainStateType instead.
        /// </summary>
        private void Awake() => SetNextStateToMain();

        private void FixedUpdate() => state.FixedUpdate();

        /// <summary>
        /// The new state is entered at once, inside the caller. The game's SetNextState only
        /// records the next state, and the machine switches on its next update.
        /// </summary>
        public void SetNextState(EntityState newState)
        {
            state?.OnExit();
            state = newState;
            newState.outer = this;
            newState.OnEnter();
        }

        public void SetNextStateToMain() => SetNextState(new Idle());
    }

    public class Run : MonoBehaviour
    {
        public static Run instance;
        private float startTime;
        public float time => Time.time - startTime;

        private void Awake()
        {
            instance = this;
            startTime = Time.time;
        }
    }

    public class BulletAttack
    {
        public delegate bool HitCallback(ref BulletHit hitInfo);

        public enum FalloffModel
        {
            None,
            DefaultBullet,
            Buckshot
        }

        public struct BulletHit
        {
            public HurtBox hitHurtBox;
            public Vector3 point;
            public float distance;
        }

        public Vector3 aimVector, origin;
        public uint bulletCount = 1;
        public float damage, force, maxDistance = 200f, maxSpread, minSpread, procCoefficient = 1f, radius, spreadPitchScale = 1f;
        public bool isCrit, HitEffectNormal, smartCollision;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public FalloffModel falloffModel;
        public HitCallback hitCallback;
        public GameObject owner, weapon, hitEffectPrefab, tracerEffectPrefab;
        public LayerMask stopperMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;

        // Each bullet flies straight along aimVector (spread, fall-off and tracers are not rebuilt) and hits, nearest first,
        // every hurtbox but its owner's that its line passes within radius of; a bullet that entityPrecise stops ends at the first.
        public void Fire()
        {
            HitCallback callback = hitCallback ?? DefaultHitCallback;
            Vector3 direction = aimVector.normalized;
            for (uint i = 0; i < bulletCount; i++)
            {
                var hits = new List<BulletHit>();
                foreach (GameObject target in GameObject.scene.ToArray())
                {
                    HurtBox hurtBox = target.GetComponent<HurtBox>();
                    Collider collider = target.GetComponent<Collider>();
                    if (hurtBox == null || collider == null || target == owner) continue;
                    Vector3 offset = target.transform.position - origin;
                    float distance = Vector3.Dot(offset, direction);
                    if (distance < 0f || distance > maxDistance || (offset - direction * distance).magnitude > radius + collider.radius) continue;
                    hits.Add(new BulletHit { hitHurtBox = hurtBox, point = origin + direction * distance, distance = distance });
                }
                foreach (BulletHit hit in hits.OrderBy(h => h.distance))
                {
                    BulletHit hitInfo = hit;
                    callback(ref hitInfo);
                    if ((stopperMask & LayerIndex.entityPrecise.mask) != 0) break;
                }
            }
        }

        public bool DefaultHitCallback(ref BulletHit hitInfo)
        {
            HurtBox hurtBox = hitInfo.hitHurtBox;
            if (hurtBox == null || hurtBox.teamIndex == owner.GetComponent<TeamComponent>().teamIndex) return false;
            hurtBox.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = owner,
                crit = isCrit,
                damage = damage,
                damageColorIndex = damageColorIndex,
                damageType = damageType,
                position = hitInfo.point,
                procCoefficient = procCoefficient
            });
            return true;
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            Linear
        }

        public enum LoSType
        {
            None,
            NearestHit
        }

        public GameObject attacker, inflictor;
        public float baseDamage, baseForce, procCoefficient, radius;
        public bool canHurtAttacker, crit;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public FalloffModel falloffModel;
        public LoSType losType;
        public Vector3 position;
        public TeamIndex teamIndex;

        // Damages once each body of another team whose hurtbox lies within radius (fall-off and line of sight are not rebuilt).
        public void Fire()
        {
            foreach (Collider collider in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask))
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                if (hurtBox == null || hurtBox.teamIndex == teamIndex) continue;
                hurtBox.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    crit = crit,
                    damage = baseDamage,
                    damageColorIndex = damageColorIndex,
                    damageType = damageType,
                    position = hurtBox.transform.position,
                    procCoefficient = procCoefficient
                });
            }
        }
    }

    public class EffectData
    {
        public Color color;
        public Quaternion rotation;
        public Vector3 start, origin;
    }

    // Effects are the renderer's part: nothing is drawn.
    public static class EffectManager
    {
        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit)
        {
        }

        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
        }
    }

    public class SurvivorDef
    {
        public string name, unlockableName, descriptionToken;
        public Color primaryColor;
        public GameObject bodyPrefab, displayPrefab;
    }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public readonly bool isFolder;
            public readonly Node parent;

            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name;
                this.isFolder = isFolder;
                this.parent = parent;
            }
        }
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = new GameObject[0];

        public static event Action<List<GameObject>> getAdditionalEntries;

        // Runs through the hooks that mods added on On.RoR2.BodyCatalog.Init.
        public static void Init() => global::On.RoR2.BodyCatalog.Run(InitBodies);

        private static void InitBodies()
        {
            var bodies = new List<GameObject> { Resources.Load<GameObject>("prefabs/characterbodies/magebody"), Resources.Load<GameObject>("prefabs/characterbodies/lemurianbody") };
            getAdditionalEntries?.Invoke(bodies);
            bodyPrefabs = bodies.ToArray();
        }

        public static int FindBodyIndex(string bodyName) => Array.FindIndex(bodyPrefabs, b => b.name == bodyName);

        public static GameObject GetBodyPrefab(int bodyIndex) => bodyIndex >= 0 && bodyIndex < bodyPrefabs.Length ? bodyPrefabs[bodyIndex] : null;
    }

    // The game's assets that the mod names, made once each: the mage's and the lemurian's bodies, and blank placeholders
    // for effects, crosshairs and displays.
    internal static class GameAssets
    {
        private static readonly Dictionary<string, UnityEngine.Object> loaded = new Dictionary<string, UnityEngine.Object>();
        private static readonly string[] placeholderFolders = { "prefabs/effects/", "prefabs/crosshair/", "prefabs/characterdisplays/" };

        internal static UnityEngine.Object Load(string path)
        {
            if (!loaded.TryGetValue(path, out UnityEngine.Object asset)) loaded[path] = asset = Make(path);
            return asset;
        }

        private static UnityEngine.Object Make(string path)
        {
            if (path == "prefabs/characterbodies/magebody") return MageBody();
            if (path == "prefabs/characterbodies/lemurianbody") return Body("LemurianBody", TeamIndex.Monster, 200f, 11f);
            return placeholderFolders.Any(path.StartsWith) ? new GameObject(path.Substring(path.LastIndexOf('/') + 1), false) : null;
        }

        private static GameObject Body(string name, TeamIndex team, float maxHealth, float damage)
        {
            var body = new GameObject(name, false) { layer = LayerIndex.entityPrecise.intVal };
            CharacterBody characterBody = body.AddComponent<CharacterBody>();
            characterBody.baseNameToken = name.ToUpperInvariant() + "_NAME";
            characterBody.baseMaxHealth = maxHealth;
            characterBody.baseDamage = damage;
            HurtBox hurtBox = body.AddComponent<HurtBox>();
            hurtBox.healthComponent = body.AddComponent<HealthComponent>();
            hurtBox.hurtBoxGroup = body.AddComponent<HurtBoxGroup>();
            body.AddComponent<TeamComponent>().teamIndex = team;
            body.AddComponent<Collider>();
            return body;
        }

        private static GameObject MageBody()
        {
            GameObject body = Body("MageBody", TeamIndex.Player, 110f, 12f);
            body.AddComponent<InputBankTest>();
            SkillLocator skillLocator = body.AddComponent<SkillLocator>();
            skillLocator.primary = Skill(body, "MagePrimary", 2);
            skillLocator.secondary = Skill(body, "MageSecondary", 1);
            skillLocator.utility = Skill(body, "MageUtility", 1);
            skillLocator.special = Skill(body, "MageSpecial", 2);
            body.AddComponent<EntityStateMachine>().customName = "Weapon";
            return body;
        }

        private static GenericSkill Skill(GameObject body, string familyName, int variantCount)
        {
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = familyName;
            family.variants = new SkillFamily.Variant[variantCount];
            for (int i = 0; i < variantCount; i++)
            {
                SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
                skillDef.skillName = familyName + i;
                skillDef.icon = new Sprite();
                skillDef.fullRestockOnAssign = true;
                family.variants[i].skillDef = skillDef;
            }
            GenericSkill skill = body.AddComponent<GenericSkill>();
            skill.SetFieldValue("_skillFamily", family);
            return skill;
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName, skillName, skillNameToken, skillDescriptionToken;
        public InterruptPriority interruptPriority;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public float baseRechargeInterval, shootDelay;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, isCombatSkill, mustKeyPress, noSprint, isBullets, fullRestockOnAssign;
        public Sprite icon;
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public string unlockableName;
            public ViewablesCatalog.Node viewableNode;
        }

        public int defaultVariantIndex;
        public Variant[] variants;
    }
}

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun
    }

    public struct SerializableEntityStateType
    {
        public Type stateType;

        public SerializableEntityStateType(Type stateType)
        {
            this.stateType = stateType;
        }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        protected float fixedAge;

        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        protected CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        protected HealthComponent healthComponent => outer.GetComponent<HealthComponent>();
        protected TeamComponent teamComponent => outer.GetComponent<TeamComponent>();
        protected InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        protected bool isAuthority => true;//The one local player owns the body

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected Ray GetAimRay() => new Ray(inputBank.aimOrigin, inputBank.aimDirection);

        // Aiming and animation are the renderer's part.
        protected void StartAimMode(Ray aimRay, float duration = 2f)
        {
        }

        protected void PlayAnimation(string layerName, string animationStateName)
        {
        }

        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
        }
    }

    public class BaseState : EntityState
    {
        private static readonly Random random = new Random();
        protected float damageStat, attackSpeedStat, critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            damageStat = characterBody.damage;
            attackSpeedStat = characterBody.attackSpeed;
            critStat = characterBody.crit;
        }

        protected bool RollCrit() => random.NextDouble() * 100.0 < critStat;
    }

    public class Idle : EntityState
    {
    }
}
