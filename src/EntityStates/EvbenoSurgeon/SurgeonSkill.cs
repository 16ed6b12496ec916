using RoR2;
using UnityEngine;

namespace EntityStates.EvbenoSurgeon
{
    /// <summary>
    /// Base for all Surgeon states. It holds the special skill reference and the rules for
    /// recharging it.
    /// </summary>
    public abstract class SurgeonSkill : BaseState
    {
        public const string LGAS_BUFF_NAME = "Laughing Gassed";
        public const float SPECIAL_COOLDOWN = 25f;
        public const float COOLDOWN_RECHARGE_MULT = 2.5f;
        public const int SPECIAL_MAX_STOCKS = 10000;
        private const int SPECIAL_STOCKS_PER_LEVEL = 4;
        protected GenericSkill specialRef { get; private set; }//Cannot be statically referenced, as CharacterBody.skillLocator is null until OnEnter()
        /// <summary>
        /// Recharge stops once stock reaches level × 4. At level 3 that is 12.
        /// </summary>
        protected bool canRechargeSpecial => specialRef.stock < characterBody.level * SPECIAL_STOCKS_PER_LEVEL;
        public override void OnEnter()
        {
            base.OnEnter();
            specialRef = characterBody.skillLocator.special;
            if (specialRef.stock > SPECIAL_MAX_STOCKS - 10) specialRef.RemoveAllStocks();//Bypass roundoff error that causes a stock to exist in addition to the cap
        }
        protected void Recharge_Special(float amount)
        {
            amount *= COOLDOWN_RECHARGE_MULT;//Apply cooldown multiplier
            // The CrippleWard buff cuts recharge to 2% of the amount.
            if (characterBody.HasBuff(BuffIndex.CrippleWard)) amount *= 0.02f;
            // Each pass spends at most the remaining cooldown, so a large amount can complete
            // several stocks. It stops when the amount is used up or the cap is reached.
            while (amount > 0 && canRechargeSpecial)
            {
                float usedCharge = specialRef.cooldownRemaining;
                specialRef.RunRecharge(Mathf.Min(usedCharge, amount));
                amount -= usedCharge;
            }
        }
    }
}
