/*
 * Transfusion heals over DURATION seconds in ticks of tickDuration. Each tick heals a share of
 * maximum health plus a quarter of a store of recent damage; damage taken since the last tick is
 * added to that store at 1.5×. While the special can still recharge, healing that would go past
 * full health is turned into special charge, measured against a base per-tick heal. A heal effect
 * plays every EFFECT_TICK_DURATION, and the state ends at DURATION whatever the attack speed.
 */
using RoR2;
using UnityEngine;

namespace EntityStates.EvbenoSurgeon
{
    public class SurgeonUtility : SurgeonSkill
    {
        public static readonly string DESCRIPTION = $"Over the next {DURATION} seconds, heal {(int)(HEALING * 100)}% of your maximum health. Heals more if damage is taken.";
        public const string NAME = "Transfusion";
        public const float COOLDOWN = 10f;
        private const byte TICKCOUNT = 8;
        private const float
            BLOODBANK = 50f,
            DURATION = 2.5f,
            HEALING = .1875f,
            HEALING_DAMAGE = .25f,
            DMGSTORE_MULT = 1.5f, TICK_DURATION = .3125f, EFFECT_TICK_DURATION = .625f, BLOODBANK_PERTICK = BLOODBANK / TICKCOUNT, HEALING_PERTICK = HEALING / TICKCOUNT;
        private float tickDuration, nextTickTime, nextEffectTime, damageStored, prevHP;
        private float GetCurrentHP => healthComponent.health + healthComponent.shield;
        private float baseHealPerTick, healPerTick;
        readonly GameObject healEffect = Resources.Load<GameObject>("prefabs/effects/medkithealeffect");
        public override void OnEnter()
        {
            base.OnEnter();
            tickDuration = TICK_DURATION / attackSpeedStat;
            nextTickTime = tickDuration;
            nextEffectTime = EFFECT_TICK_DURATION;
            // Maximum health from base and level alone. baseHealPerTick takes the smaller of this
            // and full health plus shield, and is used only to measure overheal.
            float maxHealthWithoutShields = characterBody.baseMaxHealth + (characterBody.level * characterBody.levelMaxHealth);
            float maxHealthWithShields = healthComponent.fullHealth + healthComponent.fullShield;
            baseHealPerTick = Mathf.Min(maxHealthWithoutShields, maxHealthWithShields) * HEALING_PERTICK;
            // Attack speed shortens ticks and shrinks each one by the same factor, so the total
            // stays near 18.75%. At attack speed 2 there are about 16 ticks, each healing about
            // 1.17% of maximum.
            healPerTick = maxHealthWithShields * HEALING_PERTICK / attackSpeedStat;
            damageStored = 0;
            prevHP = GetCurrentHP;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority)
            {
                // Catch-up loop: if more than one tick has come due, all of them run in this
                // FixedUpdate.
                while (nextTickTime <= fixedAge)
                {
                    // Example: taking 40 damage adds 60 to the store; this tick heals 15 of it,
                    // and the remaining 45 carries over.
                    damageStored += Mathf.Max(0, prevHP - healthComponent.combinedHealth) * DMGSTORE_MULT;
                    float dmgHeal = damageStored * HEALING_DAMAGE;
                    float healTotal = healPerTick + dmgHeal;
                    damageStored -= dmgHeal;
                    if (canRechargeSpecial)
                    {
                        // The overflow above full health is worked out before healing. Overheal
                        // equal to one baseHealPerTick gives 6.25 before Recharge_Special's
                        // multiplier.
                        float wasted = healthComponent.health + healTotal - healthComponent.fullHealth;
                        if (wasted > 0)
                        {
                            Recharge_Special(BLOODBANK_PERTICK * (wasted / baseHealPerTick));
                        }
                    }
                    healthComponent.Heal(healTotal, default, true);
                    // Taking combinedHealth after the heal means only new damage counts on the
                    // next tick.
                    prevHP = healthComponent.combinedHealth;
                    nextTickTime += tickDuration;
                }
                //Visual effect - Roughly equal to Healing Drone
                if (fixedAge >= nextEffectTime)
                {
                    EffectManager.SimpleEffect(healEffect, transform.position, transform.rotation, true);
                    nextEffectTime += EFFECT_TICK_DURATION;
                }
                // DURATION is not divided by attack speed, so the state always lasts about 2.5 s.
                if (fixedAge >= DURATION) outer.SetNextStateToMain();
            }
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Stun;
    }
}
