/*
 * Single-shot primary that fires everything on entry: one centred bullet plus a spread of wing
 * bullets. The wing count grows with the remaining primary stocks and with attack speed, and
 * per-bullet damage is scaled so that the total follows the same timescale. Enemy hits from both
 * Fire calls charge the special through bankCharge. The state then returns to main after duration
 * and can be interrupted by anything once FIRERATE has passed.
 */
using RoR2;
using UnityEngine;

namespace EntityStates.EvbenoSurgeon
{
    public class SurgeonPrimaryShotgun : SurgeonPrimary
    {
        public static readonly string DESCRIPTION = $"A burst of multiple piercing cuts that deals up to {(int)((MAX_SPREAD_SHOTS - 1) * DAMAGE_SPREAD_PERSHOT * 100)}% total damage. Attack speed increases the number of cuts, rather than their rate of fire.";
        public const string NAME = "Lacerate";
        public const int MAX_STOCKS = 5;
        public const float COOLDOWN = .75f;
        private const int MAX_SPREAD_SHOTS = 10;
        private const float
            LGAS_BOOST = 3f,
            DAMAGE_CENTER = .25f,
            DAMAGE_SPREAD_PERSHOT = .25f, FIRERATE = .25f, FORCE = 100, COOLDOWN_DELAY = 1f, PROCRATE = .5f, RADIUS = 3,
            RANGE = 200,
            SHOTS_PER_CHARGE = 2,
            SPREAD_MIN = .125f, SPREAD_MAX = 5, SPREAD_PITCH = .375f;
        protected override string HitEffectPath => "prefabs/effects/impacteffects/daggerimpact";
        protected override string TracerEffectPath => "prefabs/effects/tracers/tracerwisp";
        protected override bool piercesEnemies => true;//Makes firing LEFT,RIGHT,LEFT slightly more balanced
        public override void OnEnter()
        {
            base.OnEnter();
            //Main shot
            duration = FIRERATE + COOLDOWN_DELAY;//+1s endlag
            bool isCrit = RollCrit();
            Ray aimRay = GetAimRay();
            StartAimMode(aimRay, 2f);
            // Run time × 1.25 changes its integer part every 0.8 s of run time, so the side
            // switches on that schedule rather than per use.
            bool isLeft = (int)(Run.instance.time * duration) % 2 == 1;//timesran%2==offset ? left : right
            if (isLeft) PlayAnimation("Gesture Left, Additive", "FireGauntletLeft");
            else PlayAnimation("Gesture Right, Additive", "FireGauntletRight");
            PlayAnimation("Gesture, Additive", "HoldGauntletsUp");

            GenericSkill primary = characterBody.skillLocator.primary;
            int stocks = primary.stock;
            // The temporary stock is what primary.stock reads on the next line, so an empty
            // primary is treated as one stock.
            if (stocks == 0) primary.AddOneStock();//Temporarily add a stock for calc purposes
            // Example: 2 stocks at attack speed 1 gives timescale (1 + 2 × 2) × 1 = 5, wingShots
            // floor(4 / 2) = 2, and damageScale 5 / 3 ≈ 1.67. Reaching the 10-wing cap needs a
            // timescale of at least 21.
            float timescale = Mathf.Max(1f, (1 + SHOTS_PER_CHARGE * primary.stock) * attackSpeedStat);
            uint wingShots = (uint)Mathf.Floor(Mathf.Clamp((timescale - 1) / SHOTS_PER_CHARGE, 0, MAX_SPREAD_SHOTS));//Floor gives the right integer result on the clamp test (37 charges = 10 shots)
            float damageScale = timescale / (wingShots + 1f);//Add 1 for the center shot
            if (stocks == 0) primary.DeductStock(1);//Take the temporary stock back
            if (isAuthority)
            {
                // bankCharge scales with damageScale, so larger volleys give each hit more special
                // charge.
                bankCharge *= damageScale;
                // Both calls reuse the crit rolled at entry, so centre and wing bullets crit
                // together. Both also use DAMAGE_CENTER × damageScale for each bullet.
                Fire(aimRay, DAMAGE_CENTER * damageScale, BulletAttack.FalloffModel.Buckshot, FORCE * damageScale, RADIUS, RANGE, 1U, isCrit, DamageType.BleedOnHit, 0, 0, 1, PROCRATE);
                if (wingShots != 0) Fire(aimRay, DAMAGE_CENTER * damageScale, BulletAttack.FalloffModel.Buckshot, FORCE * damageScale, RADIUS, RANGE, wingShots, isCrit, DamageType.BleedOnHit, SPREAD_MAX, SPREAD_MIN, SPREAD_PITCH, PROCRATE);
                // The counters add up over both Fire calls. Example: 3 hits with 1 gas stack gives
                // bankCharge × (3 × 1 + 3).
                if (hasHitSomething && canRechargeSpecial) Recharge_Special(bankCharge * ((LGAS_BOOST * lgasHitCount) + rawHitCount));
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => FIRERATE > fixedAge ? InterruptPriority.Skill : InterruptPriority.Any;//Give players a bit more responsivity
    }
}
