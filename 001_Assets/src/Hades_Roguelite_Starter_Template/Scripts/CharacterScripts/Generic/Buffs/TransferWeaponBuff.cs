/*
 * Moves part of one weapon stat's scaling onto another stat each time a weapon in the buff's shape
 * fires. The share depends on the rarity of the weapon that owns the buff. LinkToWeapon looks up
 * the owning weapon from its slot and applies the inherited static or dynamic stat changes to
 * weapons in the shape without the tag filter. For non-Dynamic buffs it also hooks those weapons'
 * pre-shoot event so the transfer runs on every shot. OnPreShoot adds the base changes, then
 * writes a scaled copy of the source stat's multipliers onto the target stat and the opposite
 * amount onto the source. The description methods publish the effectiveness percent as a
 * localization parameter before emitting the localized text.
 */
using System.Collections.Generic;
using I2.Loc;
using Peldedex.Logs;
using Sirenix.OdinInspector;
using UnityEngine;

    public class TransferWeaponBuff: SubWeaponBuff, IUpgradeStats
    {
        [Space]
        [SerializeField]
        protected Dictionary<ERarity, float> _effectivenessByRarity = new Dictionary<ERarity, float>();

        [Space]
        [SerializeField]
        protected LocalizedString _effectivenessHeader = null;
        [SerializeField]
        protected LocalizedString _effectivenessDescription = null;

        /// <summary>
        /// Stat that receives the moved scaling; _statToSwapFrom below is the stat that gives it
        /// up.
        /// </summary>
        [SerializeField]
        protected EWeaponStatType _statToSwapTo;
        [SerializeField]
        protected EWeaponStatType _statToSwapFrom;

        /// <summary>
        /// Weapon in the slot this buff was linked from. Its rarity selects the effectiveness, and
        /// AppliesTo matches only this weapon.
        /// </summary>
        protected PlayerActive _owningSkill;
        
        /// <summary>
        /// Name of the localization parameter that carries the formatted percent into the
        /// description text.
        /// </summary>
        private const string EFFECTIVENESS_KEY = "Effectiveness";

        public override void LinkToWeapon(PlayerSkills attack, int ownerIndex)
        {
            if (_linked || !enabled) return;
            _owningSkill = attack.ActiveWeapons[ownerIndex];
            // An empty owner slot stops the link before anything is applied.
            if (_owningSkill== null) return;
            
            CalculateShape(ref _shapeIndices, ownerIndex);
            // Unlike the base class, this method makes no required-tag check.
            switch (_buffType)
            {
                case EBuffType.Static:
                    foreach (var index in _shapeIndices)
                    {
                        if (index >= 0 && attack.ActiveWeapons[index] != null)
                        {
                            foreach (var buffChange in _buffChanges)
                            {
                                attack.ActiveWeapons[index].UpdateStaticStatBuff(buffChange.Key, buffChange.Value);
                            }
                            _buffsIndices.Add(index);
                        }
                    }

                    break;
                case EBuffType.Dynamic:
                    foreach (var index in _shapeIndices)
                    {
                        if (index >= 0 && attack.ActiveWeapons[index] != null)
                        {
                            attack.ActiveWeapons[index].OnPreShoot += OnPreShoot;
                            _buffsIndices.Add(index);
                        }
                    }


                    break;
                case EBuffType.None:
                default:
                    break;
            }

            // The buff is marked linked only after the switch. For Static and None the loop below
            // also hooks the pre-shoot transfer and records each slot, so a Static slot appears in
            // _buffsIndices once for each pass.
            _linked = true;
            if (_buffType != EBuffType.Dynamic)
            {
                foreach (var index in _shapeIndices)
                {
                    if (index >= 0 && attack.ActiveWeapons[index] != null)
                    {
                        attack.ActiveWeapons[index].OnPreShoot += OnPreShoot;
                        _buffsIndices.Add(index);
                    }
                }
            }
            // As in the base class, an empty result rolls the link back.
            if (_buffsIndices.Count > 0)
            {
                attack.OnPreWeaponsChanged += OnPreWeaponSwap;
                _heroAttack = attack;
            }
            else
            {
                _linked = false;
            }
        }

        protected override void OnPreWeaponSwap()
        {
            // The base teardown runs first. When linked, it clears Static buffs or unhooks Dynamic
            // ones, empties _buffsIndices and marks the buff unlinked.
            base.OnPreWeaponSwap();
            if (!_linked || _heroAttack == null) return;
            
            if (_buffType != EBuffType.Dynamic)
            {
                foreach (var index in _buffsIndices)
                {
                    if (_heroAttack.ActiveWeapons[index] != null)
                    {
                        _heroAttack.ActiveWeapons[index].OnPreShoot -= OnPreShoot;
                    }
                }

                _buffsIndices.Clear();
            }

            _linked = false;
            _heroAttack.OnPreWeaponsChanged -= OnPreWeaponSwap;
        }

        protected override void OnPreShoot(PlayerActive active, StatModifications<EWeaponStatType> statChanges)
        {
            // The base stat changes go into this shot first, and the transfer is added on top of
            // them.
            base.OnPreShoot(active, statChanges);
            // The source stat is read from the weapon that is firing, but the effectiveness comes
            // from the owning weapon's rarity.
            var statToSwapFrom = active.GetStat(_statToSwapFrom);
            if (statToSwapFrom != null)
            {
                if (_effectivenessByRarity.ContainsKey(_owningSkill.Rarity))
                {
                    //Adding effectiveness
                    var upgrade = statToSwapFrom.GetStatUpgrade();
                    var effectiveness = _effectivenessByRarity[_owningSkill.Rarity];
                    // Flat additive bonuses are zeroed, so only the multipliers are moved.
                    upgrade.SetAmount(EValueScalingMethod.Additive, 0);
                    // Example: a source multiplier of 1.5 with effectiveness 0.5 gives (1.5 - 1) *
                    // 0.5 + 1 = 1.25 on the target, and an added multiplier of 0.2 becomes 0.1.
                    upgrade.SetAmount(EValueScalingMethod.Multiplicative, (upgrade.MultiplyAmount-1)*effectiveness+1);//Substract 1x baseline and multiple by % then add back baseline
                    upgrade.SetAmount(EValueScalingMethod.AddedMultiplicative, upgrade.AdditiveMultiplyAmount*effectiveness);
                    statChanges.UpdateStat(_statToSwapTo, upgrade);
                    //Removing effectiveness
                    upgrade = statToSwapFrom.GetStatUpgrade();
                    upgrade.SetAmount(EValueScalingMethod.Additive, 0);
                    // With the same numbers the source gets 1 - 0.5 * 0.5 = 0.75 and an added
                    // multiplier of -0.1, the mirror of what the target gained.
                    upgrade.SetAmount(EValueScalingMethod.Multiplicative, 1-(upgrade.MultiplyAmount-1)*effectiveness);//Substract 1x baseline and multiple by -% then add back baseline
                    upgrade.SetAmount(EValueScalingMethod.AddedMultiplicative, upgrade.AdditiveMultiplyAmount*-effectiveness);
                    statChanges.UpdateStat(_statToSwapFrom, upgrade);

                }
            }
        }
        
        

        /// <summary>
        /// Appends an effectiveness section to the base description, but only for rarities in the
        /// table. The P0 format shows 0.25 as a whole-number percent.
        /// </summary>
        public override string GetDescriptionString(ERarity rarity, List<IUpgradeStats> upgrades)
        {
            var ret = base.GetDescriptionString(rarity, upgrades);
            if (_effectivenessByRarity.ContainsKey(rarity))
            {
                // The header is added only when it yields text, preceded by a line break if the
                // base part was not empty.
                if ((string)_effectivenessHeader != null)
                {
                    if (!string.IsNullOrEmpty(ret))
                        ret += "\n";
                    ret += (string)_effectivenessHeader + "\n";
                }
                var localizationManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
                var amount = _effectivenessByRarity[rarity];
                var displayWord = amount.ToString("P0");
                // The parameter is set before the description on the next line is converted to
                // text, so that text can pick up the percent.
                localizationManager.SetParameterValue(EFFECTIVENESS_KEY, displayWord, false);
                ret += _effectivenessDescription + "\n";
            }
            return ret;
        }

        public override List<int> GetShapeIndices()
        {
            return _shapeIndices;
        }

        public override List<int> SimulateShapeIndices(int index)
        {
            var bonusIndices = new List<int>();
            CalculateShape(ref bonusIndices, index);

            return bonusIndices;
        }

        public override int GetAmountOfApplications()
        {
            return _buffsIndices.Count;
        }

        public bool ShouldAlwaysDisplay()
        {
            // This upgrade is never forced into displays.
            return false;
        }

        /// <summary>
        /// Matches only the exact owning weapon instance.
        /// </summary>
        public bool AppliesTo(object possibleTarget)
        {
            var weapon = possibleTarget as PlayerActive;
            return weapon != null && weapon == _owningSkill;
        }

        /// <summary>
        /// Returns null; WeaponBuff.GetDescriptionString skips null modifications.
        /// </summary>
        public Dictionary<EWeaponStatType, BaseUpgrade> GetModifications()
        {
            return null;
        }

        /// <summary>
        /// Builds the rarity-change preview as the old percent, a sprite marker, then the new
        /// percent in the highlight colour, for example 25% followed by a highlighted 50%. A rarity
        /// missing from the table logs a warning and its half is left out. The value returned is
        /// the localized description, not displayWord itself.
        /// </summary>
        public string GetDisplayString(InitialStats relatedStats, ERarity oldRarity, ERarity newRarity)
        {
            var ret = string.Empty;
            var localizationManager = GameDataTouchpoint.Instance.LocalizationParameterManager;
            var displayWord = string.Empty;
            if (_effectivenessByRarity.ContainsKey(oldRarity))
            {
                var amountOld = _effectivenessByRarity[oldRarity];
                displayWord += amountOld.ToString("P0");
            }
            else
            {
                Log.PostWarning($"No reduction provided for {oldRarity}");
            }

            if (_effectivenessByRarity.ContainsKey(newRarity))
            {
                var amountNew = _effectivenessByRarity[newRarity];
                displayWord += "<sprite index=0>" + StringHelper.AddColor(amountNew.ToString("P0"), "#43d18d");
            }
            else
            {
                Log.PostWarning($"No reduction provided for {newRarity}");
            }
            localizationManager.SetParameterValue(EFFECTIVENESS_KEY, displayWord, false);
                ret += _effectivenessDescription + "\n";
            return ret;
        }
    }
