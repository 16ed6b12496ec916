/*
 * Held-fire primary that runs only on the authority. Each time fixedAge passes nextTickTime, it
 * fires every bullet owed since the last tick as one BulletAttack, and damage grows with growTime.
 * A tick with a hit raises growTime, refills graceShots and charges the special; a tick with no
 * hit drains graceShots. Once graceShots falls below zero, firing stops and the state returns to
 * main duration seconds after the next scheduled tick.
 */
using RoR2;
using UnityEngine;

namespace EntityStates.EvbenoSurgeon
{
    public class SurgeonPrimaryBurst : SurgeonPrimary
    {
        public static readonly string DESCRIPTION = $"A continuous stream of rapid cuts that deals {(int)(DAMAGE * 100)}% per second. The longer it fires without missing, the more each hit charges special.";
        public const string NAME = "Incision";
        /// <summary>
        /// GRACE_MAX works out to 4. At 8 shots per second (BURST_ROF 0.125), DAMAGE_PERSHOT 0.25
        /// adds up to DAMAGE, 2 per second.
        /// </summary>
        private const float
            LGAS_BOOST=1.5f,
            BBANK_BASE = .5f, BBANK_GROWTH = .4f,
            BURST_ROF = .125f,
            DAMAGE = 2f, DAMAGE_GROWTH = .125f, ENDLAG = 1.25f,
            GRACE_MAX = .5f * 8, GRACE_RESTORE = .5f,
            PROCRATE = .625f, RADIUS = 1, RANGE = 325, SPREAD = .125f,
            DAMAGE_PERSHOT = DAMAGE / 8, DAMAGE_GROWTH_PERSHOT = DAMAGE_GROWTH / 8;
        private float nextTickTime;
        private float graceShots;
        private float growTime;
        private bool animLeft;

        protected override string HitEffectPath => "prefabs/effects/impacteffects/daggerimpact";
        protected override string TracerEffectPath => "prefabs/effects/tracers/tracerembers";
        protected override bool piercesEnemies => false;
        public override void OnEnter()
        {
            base.OnEnter();
            // Used only as the wait after graceShots runs out: 1.25 s at attack speed 1, 0.625 s
            // at attack speed 2.
            duration = ENDLAG / attackSpeedStat;
            growTime = 0f;
            nextTickTime = 0f;
            graceShots = 0f;
            StartAimMode(GetAimRay(), duration);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority)
            {
                // graceShots starts at 0, so a miss before any hit takes it below zero and ends
                // the burst.
                if (graceShots >= 0)
                {
                    if (fixedAge >= nextTickTime)
                    {

                        //Play animation
                        if (!dontAnim)
                        {
                            if (animLeft) PlayAnimation("Gesture Left, Additive", "FireGauntletLeft");
                            else PlayAnimation("Gesture Right, Additive", "FireGauntletRight");
                            PlayAnimation("Gesture, Additive", "HoldGauntletsUp");
                            animLeft = !animLeft;
                        }
                        // Toggling every tick means the animation plays on every other tick, and
                        // each played animation switches hands.
                        dontAnim = !dontAnim;
                        hasHitSomething = false;
                        //Shoot & increase counters
                        uint fireCount = 0;
                        // Reads characterBody.attackSpeed on every tick, so attack speed changes
                        // during the burst apply at once.
                        float t = BURST_ROF / characterBody.attackSpeed;
                        // Catch-up loop. With t = 0.0625, nextTickTime = 0 and fixedAge = 0.13, it
                        // counts ticks at 0, 0.0625 and 0.125, so fireCount is 3 and they all go
                        // out as one multi-bullet attack.
                        while (fixedAge >= nextTickTime)
                        {
                            fireCount++;
                            nextTickTime += t;
                        }
                        // Per-bullet damage grows linearly: at growTime 4 it is 0.25 + 0.015625 ×
                        // 4 = 0.3125 × damageStat.
                        Fire(GetAimRay(), DAMAGE_PERSHOT + DAMAGE_GROWTH_PERSHOT * growTime, BulletAttack.FalloffModel.DefaultBullet, 100, RADIUS, RANGE, fireCount, null, DamageType.Generic, SPREAD, 0, 1, PROCRATE);
                        // hasHitSomething was cleared just before Fire, so it covers this tick's
                        // bullets only.
                        if (hasHitSomething)
                        {
                            // Example: 1 hit at growTime 0 gives 0.5 × 1 × 0.5 = 0.25.
                            // Recharge_Special then multiplies this by COOLDOWN_RECHARGE_MULT.
                            if (canRechargeSpecial) Recharge_Special(BBANK_BASE * rawHitCount * ((BBANK_GROWTH * growTime) + .5f));
                            // Each plain hit adds one tick interval t, and each gas stack on a hit
                            // target adds a further 1.5 t.
                            growTime += (t * ((LGAS_BOOST * lgasHitCount) + rawHitCount));
                            rawHitCount = 0;
                            lgasHitCount = 0;
                            // At attack speed 1, a hitting tick restores 0.5 grace while a miss
                            // costs 1. The cap of 4 limits how many misses in a row a long streak
                            // can absorb.
                            graceShots += (GRACE_RESTORE / characterBody.attackSpeed);
                            if (graceShots > GRACE_MAX) graceShots = GRACE_MAX;
                        }
                        else graceShots -= 1 / characterBody.attackSpeed;
                    }
                }
                else
                {
                    // nextTickTime is already one interval past the last tick, so the wait is
                    // duration plus that gap.
                    if (fixedAge >= duration + nextTickTime)
                    {
                        outer.SetNextStateToMain();
                    }
                }
            }
        }
        private bool dontAnim=false;
    }
}
