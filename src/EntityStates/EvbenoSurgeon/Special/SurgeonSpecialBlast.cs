/*
 * Blood Bath: charge while the special is held, then release. During charging, one special stock
 * is spent every chargeSpeed after STARTUP, and chargesConsumed goes up by one each time, starting
 * at one. Releasing or running out of stock computes the blast count, per-blast damage, radius and
 * force, plays the effect, and starts a coroutine on characterBody that fires the blasts
 * BLAST_INTERVAL apart, each one wider than the last. The state returns to main after an endlag
 * counted from release, while the coroutine keeps firing.
 */
using RoR2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EntityStates.EvbenoSurgeon
{
    public class SurgeonSpecialBlast : SurgeonSkill
    {
        public static readonly string DESCRIPTION = $"A charged explosion of blood that deals {DAMAGE * 100}% damage per charge to everything in a {RADIUS}m radius. Hits multiple times at higher charges, with each hit increasing the radius by {RADIUS_SCALAR}x.";
        public const string NAME = "Blood Bath";
        private const float
            BLAST_INTERVAL = .2f, CHARGERATE = .05f, DAMAGE = 1.25f, ENDLAG = .5f,
            FORCE = 0, FORCE_GROWTH = 25, STARTUP = .25f,
            RADIUS = 25, RADIUS_GROWTH = 0, RADIUS_SCALAR = 1.35f;
        readonly GameObject explosionEffect = Resources.Load<GameObject>("prefabs/effects/vagrantnovaexplosion");
        readonly HashSet<HurtBoxGroup> alreadyDamaged = new HashSet<HurtBoxGroup>();
        readonly List<HurtBox> validCollisions = new List<HurtBox>();
        bool hasBegunFiring = false;
        private float chargeSpeed, nextChargeTime, endlag;
        private float blastDamage, blastRadius, blastForce;
        private int blastCount, blastsFired;
        /// <summary>
        /// Starts at 1, so releasing with no extra charge still counts as one charge.
        /// </summary>
        private ushort chargesConsumed;
        public override void OnEnter()
        {
            base.OnEnter();
            chargesConsumed = 1;
            // At attack speed 1 this is 0.05 s, or up to 20 charges per second.
            chargeSpeed = CHARGERATE / attackSpeedStat;
            nextChargeTime = STARTUP;
            PlayAnimation("Gesture, Additive", "PrepWall", "PrepWall.playbackRate", .5f);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority)
            {
                if (!hasBegunFiring)
                {
                    if (inputBank.skill4.down && specialRef.stock > 0)//Charging mode
                    {
                        // Without a catch-up loop, at most one charge is taken per FixedUpdate.
                        if (fixedAge >= nextChargeTime)
                        {
                            chargesConsumed++;
                            specialRef.DeductStock(1);
                            nextChargeTime += chargeSpeed;
                        }
                    }
                    else//Casting mode
                    {
                        // This branch runs once; hasBegunFiring, set at its end, sends every later
                        // update to the endlag check.
                        PlayAnimation("Gesture, Additive", "FireWall");
                        EffectData effectData = new EffectData()
                        {
                            color = Color.red,
                            rotation = Quaternion.identity,
                            start = characterBody.transform.position,
                            origin = characterBody.transform.position
                        };
                        EffectManager.SpawnEffect(explosionEffect, effectData, true);
                        // Charges 1 to 8 give 1 blast, 9 gives 2, 16 gives 3 and 25 gives 4.
                        blastCount = Mathf.Max(1, Mathf.FloorToInt(Mathf.Sqrt(chargesConsumed) - 1));
                        blastsFired = 0;
                        // Total damage is shared between blasts. Example: 16 charges give 1.25 ×
                        // 16 = 20 × damageStat, so each of 3 blasts deals about 6.67 × damageStat.
                        blastDamage = damageStat * DAMAGE * chargesConsumed / blastCount;
                        // RADIUS_GROWTH is 0, so the first blast is always 25 m across charge
                        // levels.
                        blastRadius = RADIUS + RADIUS_GROWTH * chargesConsumed;
                        // Total force is 25 per charge, split across the blasts.
                        blastForce = (FORCE + FORCE_GROWTH * chargesConsumed) / blastCount;
                        // Counted from the moment of release, not from entry.
                        endlag = fixedAge + ENDLAG / attackSpeedStat;
                        characterBody.StartCoroutine(Explosion_Coroutine());
                        hasBegunFiring = true;
                    }
                }
                else
                {
                    if (fixedAge >= endlag) outer.SetNextStateToMain();
                }
            }
        }
        private IEnumerator Explosion_Coroutine()
        {
            // The first blast fires right away and the rest follow 0.2 s apart, e.g. at 0, 0.2 and
            // 0.4 s for 3 blasts.
            while (blastCount > blastsFired)
            {
                Blast();
                yield return new WaitForSeconds(BLAST_INTERVAL);
            }
        }
        private void Blast()
        {
            new BlastAttack()
            {
                attacker = gameObject,
                baseDamage = blastDamage,
                baseForce = blastForce,
                canHurtAttacker = false,
                crit = RollCrit(),
                damageColorIndex = DamageColorIndex.Heal,
                damageType = DamageType.BleedOnHit | DamageType.Stun1s,
                falloffModel = BlastAttack.FalloffModel.Linear,
                inflictor = gameObject,
                losType = BlastAttack.LoSType.NearestHit,
                position = transform.position + new Vector3(0, 2, 0),//Low explosions aren't fun
                procCoefficient = 1f,
                radius = blastRadius,
                teamIndex = teamComponent.teamIndex
            }.Fire();
            // Radius grows geometrically: 25, 33.75, then about 45.6 m.
            blastRadius *= RADIUS_SCALAR;
            blastsFired++;
            alreadyDamaged.Clear();
            validCollisions.Clear();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Stun;
    }
}
