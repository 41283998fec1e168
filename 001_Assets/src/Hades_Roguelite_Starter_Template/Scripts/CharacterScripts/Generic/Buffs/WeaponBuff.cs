/*
 * Base class for buffs that a weapon grants to other weapon slots. It holds the per-stat changes,
 * the buff mode and the link to the skills object, and serializes its dictionary through the Odin
 * base class. Subclasses implement linking, teardown and shape queries, while this class supplies
 * the default per-shot behaviour of adding every stat change to the shot's modifications.
 * UpgradeCurrentBuffs folds an upgrade's per-rarity amounts into those changes.
 * GetDescriptionString renders the changes as localized lines and previews owned upgrades on
 * copies, so the stored changes are left as they are.
 */
using System.Collections.Generic;
using I2.Loc;
using Sirenix.OdinInspector;
using UnityEngine;

    public abstract class WeaponBuff : SerializedMonoBehaviour, IApplyBuffs
    {
        [SerializeField]
        protected Dictionary<EWeaponStatType, BaseStatUpgrade> _buffChanges = new Dictionary<EWeaponStatType, BaseStatUpgrade>();
        [HeaderAttribute("Display")]
        [SerializeField]
        private LocalizedString _buffHeader = null;
        [SerializeField] 
        protected EBuffType _buffType = EBuffType.None;
        /// <summary>
        /// True while the buff is applied to targets. Subclasses use it to block double linking and
        /// to skip teardown when no link exists.
        /// </summary>
        protected bool _linked = false;
        /// <summary>
        /// Skills object the buff is linked to, kept for teardown and exposed as PlayerSkills.
        /// </summary>
        protected PlayerSkills _heroAttack;

        public PlayerSkills PlayerSkills => _heroAttack;
        public EBuffType BuffType => _buffType;

        public delegate void OnPreLinkEvent(StatModifications<EWeaponStatType> statChanges);

        [HideInInspector]
        public OnPreLinkEvent OnPreLink;
        protected StatModifications<EWeaponStatType> _modifiedStats = new StatModifications<EWeaponStatType>(new Dictionary<EWeaponStatType, BaseStat>());
        public abstract void LinkToWeapon(PlayerSkills attack, int ownerIndex);
        protected abstract void OnPreWeaponSwap();

        /// <summary>
        /// Default dynamic behaviour: every stat change is merged into the modifications for the
        /// shot about to be fired.
        /// </summary>
        protected virtual void OnPreShoot(PlayerActive active, StatModifications<EWeaponStatType> statChanges)
        {
            foreach (var buffChange in _buffChanges)
            {
                statChanges.UpdateStat(buffChange.Key, buffChange.Value);
            }
        }

        public abstract List<int> GetShapeIndices();

        public abstract List<int> SimulateShapeIndices(int index);

        public abstract int GetAmountOfApplications();

        /// <summary>
        /// Merges statModifier's amounts at the given rarity into _buffChanges, adding when
        /// increase is true and removing otherwise. Paired calls, the old rarity with false then
        /// the new rarity with true, swap one rarity's amounts for the other's. For example, 0.1 at
        /// the old rarity and 0.2 at the new leave a net change of 0.1. A stat not yet present gets
        /// a fresh upgrade, even when the call is a removal.
        /// </summary>
        public virtual void UpgradeCurrentBuffs(
            IUpgradeStats statModifier, 
            ERarity rarity,
            bool increase)
        {
            //Ok so the point of this module is to take any changes the specific weapon upgrade had on this buff, and update our/this buff instead.
            foreach (var statChanges in statModifier.GetModifications())
            {
                var amount = statChanges.Value.GetLevelUpgrade(rarity).Amount;
                if (_buffChanges.ContainsKey(statChanges.Key))
                {
                    //Update our buffs existing buff based on what their buff changes are.
                    _buffChanges[statChanges.Key].UpdateAmount(statChanges.Value.ValueScalingMethod, amount, increase: increase);
                }
                else
                {
                    //Add to our buff list if it doesn't already exist
                    var buffStat = new BaseStatUpgrade();
                    buffStat.UpdateAmount(statChanges.Value.ValueScalingMethod, amount, increase: increase);
                    _buffChanges.Add(statChanges.Key, buffStat);
                }
            }
        }

        public virtual string GetDescriptionString(ERarity rarity, List<IUpgradeStats> upgrades)
        {
            // No stat changes means no text and no header.
            if (_buffChanges.Count == 0) return string.Empty;
            var ret = string.Empty;
            var upgradeMathMods = new List<Dictionary<EWeaponStatType, BaseUpgrade>>();
            // Upgrade amounts are previewed only above Common, and only when this buff sits on a
            // root object with no parent transform.
            if (rarity != ERarity.Common &&
                upgrades != null && 
                transform != null && 
                transform.parent == null)
            {
                foreach (var upgrade in upgrades)
                {
                    var modifications = upgrade.GetModifications();
                    if (modifications != null)
                    {
                        upgradeMathMods.Add(modifications);
                    }
                }
            }

            var localizationManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
            foreach (var buffChange in _buffChanges)
            {
                // Works on a copy so the preview never changes the stored buff.
                var clonedBuff = new BaseStatUpgrade(buffChange.Value);
                //Loop through upgrades (that probably have a reference to us, like The Fickle Promise) and just modify our buffs by that much 
                foreach (var upgradeModifier in upgradeMathMods)
                {
                    //Fetch upgraded values based on rarity of upgrade (if current weapon owns it)
                    //This is all just presentation things.
                    if (!upgradeModifier.ContainsKey(buffChange.Key))
                        continue;

                    var com = upgradeModifier[buffChange.Key];
                    // Each matching upgrade is added at the rarity being described.
                    clonedBuff.UpdateAmount(com.ValueScalingMethod, com.GetLevelUpgrade(rarity).Amount, true);
                }
                // Only one term is shown per stat, in this order of priority: a non-zero flat
                // amount, then a multiplier other than 1, then a non-zero added multiplier.
                // Example: a multiplier of 1.2 with no flat part is shown as 0.2.
                if (clonedBuff.BaseAmount != 0)
                {
                    localizationManager.SetParameterValue(buffChange.Key.ToString(),
                        PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Additive, clonedBuff.GetBaseStat().GetAmount(),
                            buffChange.Key != EWeaponStatType.StatusTypes,
                            buffChange.Key), false);

                    ret += GameDataTouchpoint.Instance.GetStringForWeaponStat(buffChange.Key) + "\n";
                }
                else if (clonedBuff.MultiplyAmount != 1)
                {

                    localizationManager.SetParameterValue(buffChange.Key.ToString(),
                        PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Multiplicative, clonedBuff.MultiplyAmount - 1, true,
                            buffChange.Key), false);
                    ret += GameDataTouchpoint.Instance.GetStringForWeaponStat(buffChange.Key) + "\n";

                }
                else if (clonedBuff.AdditiveMultiplyAmount != 0)
                {
                    localizationManager.SetParameterValue(buffChange.Key.ToString(),
                        PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.AddedMultiplicative, clonedBuff.AdditiveMultiplyAmount, true,
                            buffChange.Key), false);
                    ret += GameDataTouchpoint.Instance.GetStringForWeaponStat(buffChange.Key) + "\n";

                }

            }

            // The header is prefixed only when at least one line was produced and a term is set
            // for the header.
            if (!string.IsNullOrEmpty(ret) && !string.IsNullOrEmpty(_buffHeader.mTerm))
            {
                ret = StringHelper.AddColor(_buffHeader.ToString(), "#43d18d") + "\n" + ret;
            }

            return ret;
        }

        /// <summary>
        /// This class holds only weapon-stat changes, so a character-stat lookup always returns
        /// null.
        /// </summary>
        public BaseStatUpgrade GetUpgrade(ECharacterStatType characterStatType)
        {
            return null;
        }

        /// <summary>
        /// Returns the stored upgrade itself, so changes made by the caller affect this buff.
        /// </summary>
        public BaseStatUpgrade GetUpgrade(EWeaponStatType characterStatType)
        {
            if (!_buffChanges.ContainsKey(characterStatType)) return null;
            return _buffChanges[characterStatType];
        }
    }
