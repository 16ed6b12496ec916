/*
 * Base for the primary attacks: it loads the hit and tracer effects on entry, and Fire turns a
 * damage coefficient into a BulletAttack scaled by damageStat. Every hit goes through On_Hit,
 * which counts enemy hits and Laughing Gas stacks before handing the hit to the bullet's default
 * callback. That callback is stored in a field only while Fire runs. Subclasses read
 * hasHitSomething, rawHitCount and lgasHitCount after Fire to charge the special, and they are the
 * ones that reset these values.
 */
using RoR2;
using UnityEngine;

namespace EntityStates.EvbenoSurgeon
{
    public abstract class SurgeonPrimary : SurgeonSkill
    {
        protected const float BULLET_BLOODBANK = 0.5f;
        /// <summary>
        /// Starting special charge per hit; SurgeonPrimaryShotgun multiplies it by its damage scale
        /// before using it.
        /// </summary>
        protected float bankCharge = BULLET_BLOODBANK;
        protected float duration;

        protected abstract string HitEffectPath { get; }
        protected abstract string TracerEffectPath { get; }
        protected abstract bool piercesEnemies { get; }//Used to stop bullets that pierce from firing somewhat unevenly.

        /// <summary>
        /// Nothing in this class sets this back to false, so a subclass must clear it before a shot
        /// if it wants the flag for that shot only.
        /// </summary>
        protected bool hasHitSomething;//Used in subclasses
        /// <summary>
        /// Both counters keep adding up across Fire calls until a subclass sets them to zero.
        /// </summary>
        protected int rawHitCount = 0;
        protected int lgasHitCount = 0;
        private GameObject hitEffectPrefab, tracerEffectPrefab;
        private BulletAttack.HitCallback hitCallback;
        public override void OnEnter()
        {
            base.OnEnter();
            //Find effects before firing anything
            hitEffectPrefab = Resources.Load<GameObject>(HitEffectPath);
            tracerEffectPrefab = Resources.Load<GameObject>(TracerEffectPath);
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
        /// <summary>
        /// damage is a coefficient of damageStat. When isCrit is null, the crit is rolled once per
        /// call, so every bullet in bulletCount shares it.
        /// </summary>
        protected void Fire(Ray aimRay, float damage, BulletAttack.FalloffModel falloff, float force, float radius, float range, uint bulletCount = 1, bool? isCrit = null, DamageType damageType = DamageType.Generic, float maxSpread = 0, float minSpread = 0, float spreadPitch = 1, float procRate = 1)
        {
            BulletAttack ba = new BulletAttack()
            {
                aimVector = aimRay.direction,
                bulletCount = bulletCount,
                damage = damageStat * damage,
                damageColorIndex = DamageColorIndex.Default,
                damageType = damageType,
                falloffModel = falloff,
                force = force,
                hitCallback = On_Hit,
                HitEffectNormal = true,
                hitEffectPrefab = hitEffectPrefab,
                isCrit = isCrit ?? RollCrit(),
                maxDistance = range,
                maxSpread = maxSpread,
                minSpread = minSpread,
                origin = aimRay.origin,
                owner = gameObject,
                procCoefficient = procRate,
                radius = radius,
                smartCollision = true,
                spreadPitchScale = spreadPitch,
                tracerEffectPrefab=tracerEffectPrefab,
                weapon = gameObject
            };
            if (piercesEnemies) ba.stopperMask = LayerIndex.world.mask;//Allows a gun to fire through every part of an enemy and pierce indefinitely.
            hitCallback = ba.DefaultHitCallback;//Keep the default callback so On_Hit can pass each hit on to it.
            ba.Fire();
            // On_Hit calls through hitCallback, so it only works while ba.Fire() is running;
            // clearing the field afterwards keeps the default callback from being held between
            // shots.
            hitCallback = null;
        }
        private bool On_Hit(ref BulletAttack.BulletHit info)
        {
            // World hits, missing hurtboxes and same-team hurtboxes are not counted, but they
            // still reach the default callback below.
            if (info.hitHurtBox != null && info.hitHurtBox.teamIndex != teamComponent.teamIndex)//Hit the target.
            {
                hasHitSomething = true;
                rawHitCount++;
                // Adds the target's stack count of the gas buff, so a target with no gas stacks
                // adds 0.
                lgasHitCount += info.hitHurtBox.healthComponent.body.GetBuffCount(BuffCatalog.FindBuffIndex(LGAS_BUFF_NAME));
            }
            // The default callback's return value is passed back unchanged, so it still decides
            // how the hit is handled.
            return hitCallback(ref info);
        }
    }
}
