/*
 * Ties a buff's strength to a weapon's rarity. When the linked weapon changes rarity, this
 * component's per-rarity stat upgrades are taken out of the target buff at the old rarity and put
 * back at the new one. The subscription lasts from Awake to OnDestroy, so _linkedWeapon must be
 * assigned before Awake runs. GetDisplayString previews a rarity change against the target buff's
 * current values, showing the present value and the value after the change. It falls back to the
 * base display for Common or when no target is set.
 */
using Peldedex;
using UnityEngine;

    public class WeaponBuffUpgrades : WeaponStatUpgrade
    {
        [HeaderAttribute("Linked objects")]
        [SerializeField]
        private PlayerActive _linkedWeapon;
        [SerializeField]
        private IApplyBuffs _target;

        private void Awake()
        {
            _linkedWeapon.OnRarityChanged += OnRarityChanged;
        }

        private void OnDestroy()
        {
            _linkedWeapon.OnRarityChanged -= OnRarityChanged;
        }

        public override string GetDisplayString(InitialStats relatedStats, ERarity oldRarity, ERarity newRarity)
        {
            //Most rarities will need to know about their main upgrade WITHOUT any mods from cards
            if (oldRarity != ERarity.Common && _target != null)
            {
                var ret = string.Empty;
                var localizationManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
                var buffString = string.Empty;

                foreach (var statUpgrade in _statUpgrades)
                {
                    // Only stats whose amount differs between the two rarities are listed.
                    // Example: 2 at the old rarity and 3 at the new gives a difference of 1.
                    var differencesFromRarity = statUpgrade.Value.GetLevelUpgrade(newRarity).Amount - statUpgrade.Value.GetLevelUpgrade(oldRarity).Amount;
                    if (differencesFromRarity != 0)
                    {
                        var mainStat = _target.GetUpgrade(statUpgrade.Key);
                        // When the target has no entry for this stat, only the difference is
                        // shown, such as the 1 above.
                        if (mainStat == null)
                        {
                            buffString = PlayerSkill.DisplayStringForUpgrade(statUpgrade.Value.ValueScalingMethod, differencesFromRarity, true, statUpgrade.Key);
                        }
                        else
                        {
                            // The current value is chosen by scaling method, and multipliers are
                            // shown as their gain over 1.
                            switch (statUpgrade.Value.ValueScalingMethod)
                            {
                                case EValueScalingMethod.Additive:
                                    buffString = PlayerSkill.DisplayStringForUpgrade(statUpgrade.Value.ValueScalingMethod, mainStat.BaseAmount, true, statUpgrade.Key);

                                    break;
                                case EValueScalingMethod.Multiplicative:
                                    buffString = PlayerSkill.DisplayStringForUpgrade(statUpgrade.Value.ValueScalingMethod, mainStat.MultiplyAmount-1, true, statUpgrade.Key);

                                    break;
                                case EValueScalingMethod.AddedMultiplicative:
                                    buffString = PlayerSkill.DisplayStringForUpgrade(statUpgrade.Value.ValueScalingMethod, mainStat.AdditiveMultiplyAmount, true, statUpgrade.Key);
                                    break;
                                case EValueScalingMethod.Invalid:
                                    break;
                            }

                            // The clone takes out the old rarity's amount and puts in the new one,
                            // the same steps OnRarityChanged applies to the real buff, so the
                            // preview leaves the target untouched.
                            var clonedUpgrade = new BaseStatUpgrade(mainStat);
                            clonedUpgrade.UpdateAmount(statUpgrade.Value.ValueScalingMethod, statUpgrade.Value.GetLevelUpgrade(oldRarity).Amount, increase: false);
                            clonedUpgrade.UpdateAmount(statUpgrade.Value.ValueScalingMethod, statUpgrade.Value.GetLevelUpgrade(newRarity).Amount, increase: true);

                            switch (statUpgrade.Value.ValueScalingMethod)
                            {
                                case EValueScalingMethod.Additive:
                                    // The new value follows a sprite marker and is drawn in the
                                    // highlight colour.
                                    buffString += "<sprite index=0>" + StringHelper.AddColor(
                                        PlayerSkill.DisplayStringForUpgrade(statUpgrade.Value.ValueScalingMethod, clonedUpgrade.BaseAmount, true,
                                            statUpgrade.Key), "#43d18d");

                                    break;
                                case EValueScalingMethod.Multiplicative:
                                    buffString += "<sprite index=0>" + StringHelper.AddColor(
                                        PlayerSkill.DisplayStringForUpgrade(statUpgrade.Value.ValueScalingMethod, clonedUpgrade.MultiplyAmount-1, true,
                                            statUpgrade.Key), "#43d18d");
                                
                                    break;
                                case EValueScalingMethod.AddedMultiplicative:
                                    buffString += "<sprite index=0>" + StringHelper.AddColor(
                                        PlayerSkill.DisplayStringForUpgrade(statUpgrade.Value.ValueScalingMethod, clonedUpgrade.AdditiveMultiplyAmount, true,
                                            statUpgrade.Key), "#43d18d");
                                    break;
                            }

                        }

                        // The stat's parameter is set before its localized line is fetched.
                        localizationManager.SetParameterValue(statUpgrade.Key.ToString(), buffString, false);
                        ret += GameDataTouchpoint.Instance.GetStringForWeaponStat(statUpgrade.Key) + "\n";
                    }
                }

                // The header is prefixed only when some line was produced and a header term is
                // set.
                if (!string.IsNullOrEmpty(ret) && !string.IsNullOrEmpty(_displayHeader.mTerm))
                {
                    ret = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + ret;
                }

                return ret;
            }

            return base.GetDisplayString(relatedStats, oldRarity, newRarity);
        }

        /// <summary>
        /// Removal at the old rarity comes before adding at the new one, so the buff ends up
        /// holding only the new rarity's amounts.
        /// </summary>
        private void OnRarityChanged(ERarity oldRarity, ERarity newRarity)
        {
            _target.UpgradeCurrentBuffs(this, oldRarity, false);
            _target.UpgradeCurrentBuffs(this, newRarity, true);
        }

        /// <summary>
        /// Matches only the exact target buff instance.
        /// </summary>
        public override bool AppliesTo(object possibleTarget)
        {
            var weapon = possibleTarget as IApplyBuffs;
            return weapon != null && weapon == _target;
        }
    }
