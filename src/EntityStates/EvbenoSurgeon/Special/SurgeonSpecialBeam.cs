/*
 * Held special beam. The first shot always fires STARTUP seconds after entry. After that, a
 * two-bullet shot goes out every FIRERATE seconds while the special key is held and stock remains,
 * and each of these shots costs one special stock and hits harder than the last. Once the key is
 * released or stock runs out, the state returns to main as soon as fixedAge reaches endlag.
 */
using RoR2;
using UnityEngine;

namespace EntityStates.EvbenoSurgeon
{
    public class SurgeonSpecialBeam : SurgeonSkill
    {
        public static readonly string DESCRIPTION = $"A concentrated ray of blood that deals {(int)(DAMAGE * 100)}%+{(int)(DAMAGE_BUILDUP * 100)}% damage per charge. Fires up to 20 charges per second.";
        public const string NAME = "The Sanguinator";
        private const int SHOTCOUNT = 2;
        private const float
            DAMAGE = 3f,
            DAMAGE_BUILDUP = .125f,
            DISTANCE = 10000, STARTUP = .2f, ENDLAG = .25f,
            FIRERATE = .05f, RADIUS = 3,
            SPREAD_MIN = 0f, SPREAD_MAX = 1.5f;
        readonly GameObject hitEffectPrefab = Resources.Load<GameObject>("prefabs/effects/impacteffects/explosiongolem");
        readonly GameObject tracerEffectPrefab = Resources.Load<GameObject>("prefabs/effects/tracers/tracergolem");
        private float endlag, nextShootTime;
        private int shotsFired;
        public override void OnEnter()
        {
            base.OnEnter();
            nextShootTime = STARTUP;
            // endlag is an absolute fixedAge (0.45 / attack speed), not a delay after release. A
            // beam held past it ends on the first FixedUpdate after release.
            endlag = .45f / attackSpeedStat;
            PlayAnimation("Gesture, Additive", "PrepFlamethrower", "Flamethrower.playbackRate", .6f);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority)
            {
                // The shotsFired == 0 check makes the first shot fire whatever the input or stock.
                if (shotsFired == 0 || (inputBank.skill4.down && specialRef.stock > 0))
                {
                    if (fixedAge >= nextShootTime)
                    {
                        Ray aimRay = GetAimRay();
                        // The first shot starts aiming and the hold animation and takes no stock
                        // in this state. Every later shot takes one.
                        if (shotsFired == 0)
                        {
                            StartAimMode(aimRay, 2f);
                            PlayAnimation("Gesture, Additive", "HoldGauntletsUp");
                        }
                        else
                        {

                            if (specialRef.stock > 0) specialRef.DeductStock(1);
                        }
                        // Each bullet deals damageStat × (3 + 0.125 × shotsFired) / 2. At
                        // shotsFired 8 that is 2 per bullet, 4 for the pair.
                        new BulletAttack()
                        {
                            aimVector = aimRay.direction,
                            bulletCount = SHOTCOUNT,
                            damage = damageStat * (DAMAGE + DAMAGE_BUILDUP * shotsFired) / SHOTCOUNT,
                            damageColorIndex = DamageColorIndex.Heal,
                            damageType = shotsFired > 5 ? DamageType.Stun1s : DamageType.Generic,//6th hit and beyond stuns.
                            falloffModel = BulletAttack.FalloffModel.None,
                            force = 500,
                            HitEffectNormal = true,
                            hitEffectPrefab = hitEffectPrefab,
                            isCrit = RollCrit(),
                            maxDistance = DISTANCE,
                            maxSpread = SPREAD_MAX,
                            minSpread = SPREAD_MIN,
                            origin = aimRay.origin + new Vector3(0, 2, 0),
                            owner = gameObject,
                            procCoefficient = 1,
                            radius = RADIUS,
                            smartCollision = true,
                            tracerEffectPrefab = tracerEffectPrefab,
                            weapon = gameObject
                        }.Fire();
                        shotsFired++;
                        // With no catch-up loop, at most one shot fires per FixedUpdate, so a
                        // fixed step longer than FIRERATE lowers the real rate.
                        nextShootTime += FIRERATE;
                    }
                }
                else
                {
                    if (fixedAge >= endlag) outer.SetNextStateToMain();
                }
            }
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Stun;
    }
}
