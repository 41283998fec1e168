/*
 * Applies configured status effects to the hero's health in one of two modes. In Static mode they
 * are applied once when linked to a player's weapon set. In Dynamic mode they are applied before
 * every shot of the main weapon. LinkToWeapon sets up the chosen mode and subscribes to the
 * weapon-swap event; OnPreWeaponSwap undoes that setup and unlinks, so every weapon change needs a
 * new link call. Upgrades change the stack count and add status flags, and GetDescriptionString
 * builds the localized tooltip from the same fields. The hero health is cached in Start, and
 * neither mode applies anything without it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ApplyStatusEffect : MonoBehaviour, IApplyBuffs
{
    public EStatusType StatusTypes
    {
        get
        {
            return this._statusTypes;
        }
    }

    public EBuffType BuffType
    {
        get
        {
            return this._buffType;
        }
    }

    private void Start()
    {
        this._health = Hero.Instance.HeroHealth;
    }

    /// <summary>
    /// A second call while linked is ignored because of _linked. The link is rolled back, so a
    /// later call can retry, if the mode cannot apply: there is no main weapon, health is not
    /// cached (for example before Start runs), or the buff type matches neither case. Only a
    /// successful link subscribes to the swap event.
    /// </summary>
    public void LinkToWeapon(PlayerSkills attack, int ownerIndex)
    {
        if (this._linked)
        {
            return;
        }
        this._linked = true;
        this._playerSkills = attack;
        switch (this._buffType)
        {
            case EBuffType.Static:
                if (attack.MainWeapon != null && this._health != null)
                {
                    // Walks single-bit flags by doubling from Poison and stops before 256. Each
                    // flag set in _statusTypes gets _stacksToApply stacks on the hero.
                    for (EStatusType estatusType = EStatusType.Poison; (int)estatusType < 256; estatusType = (EStatusType)((int)estatusType << 1))
                    {
                        if ((this._statusTypes & estatusType) != EStatusType.None && this._health != null)
                        {
                            this._health.ApplyStatus(estatusType, this._stacksToApply);
                        }
                    }
                    this._isApplied = true;
                }
                break;
            case EBuffType.Dynamic:
                if (attack.MainWeapon != null && this._health != null)
                {
                    attack.MainWeapon.OnPreShoot += this.OnPreShoot;
                    this._isApplied = true;
                }
                break;
        }
        if (!this._isApplied)
        {
            this._playerSkills = null;
            this._linked = false;
            return;
        }
        attack.OnPreWeaponsChanged += this.OnPreWeaponSwap;
    }

    /// <summary>
    /// Runs before the weapons change and reverses whatever LinkToWeapon set up for the buff type.
    /// It then unsubscribes itself, so the component stays unlinked until LinkToWeapon is called
    /// again.
    /// </summary>
    protected void OnPreWeaponSwap()
    {
        if (!this._linked || this._playerSkills == null)
        {
            return;
        }
        switch (this._buffType)
        {
            case EBuffType.Static:
                this._playerSkills.MainWeapon.ClearStaticBuffs();
                this._isApplied = false;
                break;
            case EBuffType.Dynamic:
                this._playerSkills.MainWeapon.OnPreShoot -= this.OnPreShoot;
                this._isApplied = false;
                break;
        }
        this._linked = false;
        this._playerSkills.OnPreWeaponsChanged -= this.OnPreWeaponSwap;
    }

    /// <summary>
    /// Subscribed to the main weapon's pre-shoot event in Dynamic mode. With no activation
    /// condition every shot applies the statuses; otherwise only shots for which the delegate
    /// returns true do.
    /// </summary>
    protected void OnPreShoot(PlayerActive active, StatModifications<EWeaponStatType> statChanges)
    {
        bool conditionMet = true;
        if (this._activationCondition != null)
        {
            conditionMet = this._activationCondition();
        }
        if (!conditionMet)
        {
            return;
        }
        this.ApplyStatus();
    }

    /// <summary>
    /// Does nothing until the hero health has been cached; otherwise it uses the same flag walk as
    /// the Static link.
    /// </summary>
    public void ApplyStatus()
    {
        if (this._health == null)
        {
            return;
        }
        for (EStatusType estatusType = EStatusType.Poison; (int)estatusType < 256; estatusType = (EStatusType)((int)estatusType << 1))
        {
            if ((this._statusTypes & estatusType) != EStatusType.None)
            {
                this._health.ApplyStatus(estatusType, this._stacksToApply);
            }
        }
    }

    public List<int> GetShapeIndices()
    {
        return null;
    }

    public List<int> SimulateShapeIndices(int index)
    {
        return null;
    }

    /// <summary>
    /// StatusStacks changes the stack count by the truncated amount for the given rarity, so 2.7
    /// adds or removes 2. A StatusTypes amount is cast to flags and OR-ed in whether increase is
    /// true or false. All other stat types are ignored.
    /// </summary>
    public virtual void UpgradeCurrentBuffs(IUpgradeStats statModifier, ERarity rarity, bool increase)
    {
        foreach (KeyValuePair<EWeaponStatType, BaseUpgrade> keyValuePair in statModifier.GetModifications())
        {
            float amount = keyValuePair.Value.GetLevelUpgrade(rarity).Amount;
            if (keyValuePair.Key == EWeaponStatType.StatusStacks)
            {
                if (increase)
                {
                    this._stacksToApply += (int)amount;
                }
                else
                {
                    this._stacksToApply -= (int)amount;
                }
            }
            else if (keyValuePair.Key == EWeaponStatType.StatusTypes)
            {
                this._statusTypes |= (EStatusType)amount;
            }
        }
    }

    /// <summary>
    /// Returns an empty string when no status flags are set. Otherwise it writes the status types
    /// and the stack count into the shared localization parameters and appends one localized line
    /// for each. The green header is prepended when its term is set. Upgrade modifications are
    /// gathered only for rarities other than Common and only when the list is not null.
    /// </summary>
    public string GetDescriptionString(ERarity rarity, List<IUpgradeStats> upgrades)
    {
        if (this._statusTypes == EStatusType.None)
        {
            return string.Empty;
        }
        List<Dictionary<EWeaponStatType, BaseUpgrade>> list = new List<Dictionary<EWeaponStatType, BaseUpgrade>>();
        if (rarity != ERarity.Common && upgrades != null)
        {
            foreach (IUpgradeStats upgradeStats in upgrades)
            {
                Dictionary<EWeaponStatType, BaseUpgrade> modifications = upgradeStats.GetModifications();
                if (modifications != null)
                {
                    list.Add(modifications);
                }
            }
        }
        string result = string.Empty;
        I2.Loc.LocalizationParamsManager localizationParameterManager = GameDataTouchpoint.Instance.LocalizationParameterManager;

        localizationParameterManager.SetParameterValue(EWeaponStatType.StatusTypes.ToString(), PlayerSkill.DisplayStringForWeaponType(EWeaponStatType.StatusTypes, (int)this._statusTypes), false);
        result += GameDataTouchpoint.Instance.GetStringForWeaponStat(EWeaponStatType.StatusTypes, true).ToString() + "\n";

        // Starts from the current stack count and folds in each gathered StatusStacks upgrade at
        // the given rarity, so the text shows the count after those upgrades.
        BaseStat baseStat = new BaseStat((float)this._stacksToApply, 1f, 0f);
        foreach (Dictionary<EWeaponStatType, BaseUpgrade> dictionary in list)
        {
            if (dictionary.ContainsKey(EWeaponStatType.StatusStacks))
            {
                BaseUpgrade baseUpgrade = dictionary[EWeaponStatType.StatusStacks];
                baseStat.UpdateAmount(baseUpgrade.ValueScalingMethod, baseUpgrade.GetLevelUpgrade(rarity).Amount, true);
            }
        }
        localizationParameterManager.SetParameterValue(EWeaponStatType.StatusStacks.ToString(), PlayerSkill.DisplayStringForWeaponType(EWeaponStatType.StatusStacks, baseStat.GetAmount()), false);
        result += GameDataTouchpoint.Instance.GetStringForWeaponStat(EWeaponStatType.StatusStacks, true).ToString() + "\n";
        if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(this._headerDescription.mTerm))
        {
            result = StringHelper.AddColor(this._headerDescription.ToString(), "#43d18d") + "\n" + result;
        }
        return result;
    }

    public BaseStatUpgrade GetUpgrade(ECharacterStatType characterStatType)
    {
        return null;
    }

    public BaseStatUpgrade GetUpgrade(EWeaponStatType characterStatType)
    {
        return null;
    }

    public int GetAmountOfApplications()
    {
        return 0;
    }

    [SerializeField]
    protected int _stacksToApply = 1;

    [SerializeField]
    protected I2.Loc.LocalizedString _headerDescription = default(I2.Loc.LocalizedString);

    /// <summary>
    /// Optional gate checked on every shot in Dynamic mode; null means the statuses are always
    /// applied.
    /// </summary>
    public ApplyStatusEffect.BuffActivationEvent _activationCondition;

    [SerializeField]
    protected EStatusType _statusTypes;

    [SerializeField]
    protected EBuffType _buffType;

    /// <summary>
    /// Set when a mode's setup succeeds; LinkToWeapon uses it to decide whether to keep the link.
    /// </summary>
    protected bool _isApplied;

    protected PlayerSkills _playerSkills;

    /// <summary>
    /// True while linked to a weapon set; blocks re-linking until OnPreWeaponSwap clears it.
    /// </summary>
    protected bool _linked;

    protected Health _health;

    public delegate bool BuffActivationEvent();
}
