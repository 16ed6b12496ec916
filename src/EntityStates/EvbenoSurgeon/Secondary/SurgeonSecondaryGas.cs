/*
 * Laughing Gas: the state only plays the cast and leaves after a short endlag. The damage cloud
 * runs in a coroutine started on characterBody, so it keeps going after this state exits. After
 * CAST_TIME, the coroutine blasts every hitDuration until gasTimer reaches LGAS_DURATION. Each
 * blast damages every enemy hurtbox group inside the sphere around the fixed cast point, with
 * damage falling off linearly with distance. It stuns during the first seconds and applies Blinded
 * and the gas buff once per body. When the cloud ends, one stack of each of those buffs is removed
 * from every body it tracked.
 */
using RoR2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EntityStates.EvbenoSurgeon
{
    public class SurgeonSecondaryGas : SurgeonSkill
    {
        public static readonly string DESCRIPTION = $"Covers the surrounding area in gas for {LGAS_DURATION} seconds. Enemies within range are stunned, take more damage, and charge Special faster when hit by a Primary.";
        public const string NAME = "Laughing Gas";
        public const float COOLDOWN = 18f;
        private const float
            CAST_TIME = .8125f,
            ENDLAG = .5f,
            LGAS_DAMAGE = 7.5f, LGAS_DURATION = 7, LGAS_DURATION_STUN = 3, LGAS_PROCRATE = .1f, LGAS_RADIUS = 25, LGAS_TICKRATE = .5f;
        /// <summary>
        /// 14 ticks of 0.5 s cover the 7 s cloud, so the full damage is spread over all of them.
        /// </summary>
        private const float LGAS_DAMAGE_PERTICK = LGAS_DAMAGE / 14;
        readonly GameObject explosionEffect = Resources.Load<GameObject>("prefabs/effects/omnieffect/omniexplosionvfxgreaterwisp");
        readonly GameObject castEffect = Resources.Load<GameObject>("prefabs/effects/impacteffects/beetlespitexplosion");
        /// <summary>
        /// alreadyDamaged lasts for one blast only; debuffed lasts for the whole cloud.
        /// </summary>
        readonly HashSet<HurtBoxGroup> alreadyDamaged = new HashSet<HurtBoxGroup>();
        readonly HashSet<CharacterBody> debuffed = new HashSet<CharacterBody>();
        private Vector3 gasPoint;
        private float gasTimer, hitDuration, endlag;
        float gasDamage;
        public override void OnEnter()
        {
            base.OnEnter();
            gasTimer = 0f;
            endlag = ENDLAG / attackSpeedStat;
            hitDuration = LGAS_TICKRATE;
            // The cloud stays where the caster stood at entry and does not follow them.
            gasPoint = transform.position;
            // Snapshot at entry: damageStat 12 at attack speed 1 gives 12 × 0.5357 ≈ 6.43 per tick
            // at the centre.
            gasDamage = damageStat * LGAS_DAMAGE_PERTICK * attackSpeedStat;
            PlayAnimation("Gesture, Additive", "FireNovaBomb");
            EffectManager.SimpleEffect(castEffect, gasPoint, Quaternion.identity, true);
            // The coroutine is tied to characterBody, not to this state, so leaving the state at
            // endlag does not stop the cloud.
            characterBody.StartCoroutine(LGas_Coroutine());
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= endlag && isAuthority) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
        private IEnumerator LGas_Coroutine()
        {
            yield return new WaitForSeconds(CAST_TIME);
            while (gasTimer < LGAS_DURATION)
            {
                // The first blast lands CAST_TIME + 0.5 s after entry. gasTimer takes the values
                // 0, 0.5, … 6.5, which gives 14 blasts.
                yield return new WaitForSeconds(hitDuration);
                Blast();
                gasTimer += hitDuration;
            }
            //Remove debuffs from characters after the cloud disappears
            foreach (CharacterBody bod in debuffed)
            {
                bod.RemoveBuff(BuffIndex.Blinded);
                bod.RemoveBuff(BuffCatalog.FindBuffIndex(LGAS_BUFF_NAME));
            }
        }
        private void Blast()
        {
            EffectManager.SimpleEffect(explosionEffect, gasPoint, Quaternion.identity, true);
            DamageType dmg = DamageType.NonLethal | DamageType.BypassArmor | DamageType.CrippleOnHit | DamageType.BleedOnHit;
            // gasTimer ≤ 3 holds for its values 0 through 3.0, so the first 7 blasts stun.
            if (gasTimer<=LGAS_DURATION_STUN)dmg|= DamageType.Stun1s;
            // entityPrecise can return several hurtboxes for one enemy, which is why hits are
            // filtered by hurtBoxGroup below.
            Collider[] colliders = Physics.OverlapSphere(gasPoint, LGAS_RADIUS, LayerIndex.entityPrecise.mask);
            foreach (Collider cldr in colliders)
            {
                HurtBox hurtBox = cldr.GetComponent<HurtBox>();
                // Skips colliders with no HurtBox, the caster's own health component, same-team
                // targets and any group already hit in this blast.
                if (hurtBox == null || hurtBox.healthComponent == healthComponent || hurtBox.teamIndex == teamComponent.teamIndex || alreadyDamaged.Contains(hurtBox.hurtBoxGroup)) continue;
                alreadyDamaged.Add(hurtBox.hurtBoxGroup);
                // Linear falloff: a target 10 m away gets 1 − 10/25 = 0.6, and 25 m or more gets
                // 0.
                float damageMult = 1 - Mathf.Clamp01(Vector3.Distance(gasPoint, hurtBox.transform.position) / LGAS_RADIUS);
                DamageInfo di = new DamageInfo()
                {
                    attacker = gameObject,
                    crit = RollCrit(),
                    damage = gasDamage * damageMult,
                    damageColorIndex = DamageColorIndex.Poison,
                    damageType = dmg,
                    position = hurtBox.transform.position,
                    procChainMask = new ProcChainMask(),
                    procCoefficient = LGAS_PROCRATE
                };
                hurtBox.healthComponent.TakeDamage(di);

                CharacterBody cb = hurtBox.healthComponent.body;
                // Damage repeats every blast, but each body gets the debuffs only once per cloud.
                if (!debuffed.Contains(cb))
                {
                    //Add debuffs
                    cb.AddBuff(BuffIndex.Blinded);
                    cb.AddBuff(BuffCatalog.FindBuffIndex(LGAS_BUFF_NAME));
                    //Track in HashSet
                    debuffed.Add(cb);
                }
            }
            // Clearing the set lets the next blast hit the same enemies again.
            alreadyDamaged.Clear();
        }
    }
}
