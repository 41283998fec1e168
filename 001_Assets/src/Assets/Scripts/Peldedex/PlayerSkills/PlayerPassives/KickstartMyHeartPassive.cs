/*
 * Builds a stacking buff, healing by default, while the hero stands still: every application
 * interval, taken from this passive's HitInterval stat, adds one per-stack upgrade until a cap,
 * and the first stack starts looped visual and sound effects. Moving starts a short grace timer
 * during which stacks keep building; if it runs out while the hero is still moving, every stack is
 * removed, the effects stop and the interval restarts. ActivatePassive wires the movement and
 * rarity events and computes the interval and per-stack upgrades. RarityChanged removes,
 * recalculates and reapplies, so stacks survive a rarity change, and an FMOD parameter tracks the
 * fraction of the cap reached.
 */
using DG.Tweening;
using FMODUnity;
using I2.Loc;
using QFSW.QC;
using Peldedex.Logs;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Windows;

public class KickstartMyHeartPassive : StackingPlayerPassive
{
    /// <summary>
    /// Stack cap, and also the divisor that splits each stat's full value into per-stack shares.
    /// </summary>
    [SerializeField]
    private int _maxApplicationCount = 10;

    [SerializeField]
    private List<ECharacterStatType> _statsToTryBuff = new List<ECharacterStatType>() { ECharacterStatType.HealthRegen };

    [SerializeField]
    private LocalizedString _displayHeader;

    /// <summary>
    /// Seconds of movement tolerated before stacks are lost; stacking continues during this window.
    /// </summary>
    [SerializeField]
    private float _mobileTimeAllowed            = 0.2f;

    [Header("SFX parameters")]
    [SerializeField]
    private EventReference _kmhLoopSFX;

    /// <summary>
    /// Name of an FMOD parameter set to stacks divided by cap; it is resolved once in Awake.
    /// </summary>
    [SerializeField, ParamRef]
    private string _kmhParameter;

    [Header("VFX parameters")]
    [SerializeField]
    protected PoolableObjectReference _onActivateVFX;
    [SerializeField]
    protected Transform _parent;
    [SerializeField]
    protected Vector2 _spawnOffset   = Vector2.zero;
    [SerializeField]
    protected Vector3 _spawnScale    = Vector3.one;
    [SerializeField]
    protected bool _multiplyZScaleByParent;

    /// <summary>
    /// Handle to the pooled VFX, set only through the VFXSpawned callback; PlayFX skips spawning
    /// while it is set, and StopFX clears it.
    /// </summary>
    protected VFXObject _spawnedVFX;

    private int _currentApplications;

    private int _maxAmountOfApplications;
    
    /// <summary>
    /// Time between stacks; zero or less disables the stacking block in Update, and
    /// DeactivatePassive sets it to -1.
    /// </summary>
    private BeatSecondVariable _applicationInterval = new BeatSecondVariable(0, true);
    
    /// <summary>
    /// Counts down to the next stack; once the cap is reached it is left negative, which also halts
    /// the countdown block.
    /// </summary>
    private float _timeToNextApplication;
    /// <summary>
    /// Grace timer started by moving; -1 means no grace window is running.
    /// </summary>
    private float _remainingMobileTime;

    private HeroMovement _movement;

    private PlayerCharacterStats _playerStats;

    private Dictionary<ECharacterStatType, BaseStatUpgrade> _upgrades = new Dictionary<ECharacterStatType, BaseStatUpgrade>();

    private FMOD.Studio.EventInstance _eventInstance;
    private FMOD.Studio.PARAMETER_DESCRIPTION _kmhParameterDescription;

    private RunStatTracker _runStatTracker;

    protected override void Awake()
    {
        base.Awake();

        if (!string.IsNullOrEmpty(_kmhParameter))
        {
            // The later IsNull checks on the description's guid skip parameter updates when no
            // description was resolved here.
            RuntimeManager.StudioSystem.getParameterDescriptionByName(_kmhParameter, out _kmhParameterDescription);
        }

        _runStatTracker = GameDataTouchpoint.Instance.RunStats;
    }

    private void OnDestroy()
    {
        if (Hero.Instance != null && _movement != null)
        {
            _movement.OnMovementStateChanged -= OnMovementStateChanged;
        }
        // Stops the effects even if the passive was never deactivated, so the loop does not keep
        // playing.
        StopFX();

        OnRarityChanged -= RarityChanged;
    }

    private void Update()
    {
        // A running grace timer lets the stack timer below keep advancing; expiry clears all
        // stacks and ends the frame.
        if (_remainingMobileTime > 0)
        {
            _remainingMobileTime -= Time.deltaTime;

            if (_remainingMobileTime <= 0)
            {
                RemoveBuff(0, false, EStatusType.None, null);
                return;
            }
        }
        else if (_movement != null && _movement.MoveState == MovementState.Moving)
        {
            return;
        }

        // Runs only while an interval is set and a stack is pending; at the cap
        // _timeToNextApplication stays negative, so this block stops, activity updates included.
        if (_applicationInterval > 0 && _timeToNextApplication > 0)
        {
            _timeToNextApplication -= Time.deltaTime;
            if (_timeToNextApplication < 0)
            {
                ApplyAllBuffs();

                // Checked before the increment, so the effects start only on the first stack.
                if (_currentApplications <= 0)
                {
                    PlayFX();
                }

                OnUse?.Invoke(null, Hero.Instance.transform.position, Quaternion.identity);
                ++_currentApplications;

                OnStackCountChanged?.Invoke(_currentApplications);

                if(!_kmhParameterDescription.guid.IsNull)
                {
                    // The parameter gets stacks over cap, e.g. 4 of 10 gives 0.4.
                    RuntimeManager.StudioSystem.setParameterByID(_kmhParameterDescription.id, (float)_currentApplications / _maxAmountOfApplications);
                }

                // Adding rather than resetting carries this frame's overshoot into the next
                // interval: with a 1 s interval and the timer at −0.02, the next stack comes 0.98
                // s later.
                if (_maxAmountOfApplications > _currentApplications)
                {
                    _timeToNextApplication += (float)_applicationInterval.GetSeconds();
                }
            }

            if (_applicationInterval != 0)
            {
                BeatSecondVariable inverse = _applicationInterval.GetSeconds();
                // Reports the elapsed fraction of the interval: 2 s with 0.5 s left gives (2 −
                // 0.5) / 2 = 0.75.
                OnActivityChanged?.Invoke(((float)inverse - _timeToNextApplication) / (float)inverse);
            }
        }

        // Frame time accumulates into this run statistic while stacks are full.
        if (_currentApplications >= _maxApplicationCount && _runStatTracker != null)
        {
            _runStatTracker.AddFloat("KickstartMyHeartMaxTime", Time.deltaTime);
        }
    }

    private void PlayFX()
    {
        // Only one VFX at a time; _spawnedVFX is filled by the VFXSpawned callback.
        if (_spawnedVFX == null && _onActivateVFX != null)
        {
            Vector3 scale = _spawnScale;
            if (_multiplyZScaleByParent && _parent != null)
            {
                // The z scale is multiplied by the parent's x scale, not its z.
                scale.z *= _parent.localScale.x;
            }
            PooledObjects.Instance.AcquireObject(_onActivateVFX, new VFXContext(gameObject, _parent == null ? transform.position : (Vector3)_spawnOffset, Quaternion.identity, scale, _parent), VFXSpawned);
        }

        // A valid handle means the loop is already playing, so repeated calls do not start
        // overlapping sounds.
        if (!_eventInstance.isValid() && !_kmhLoopSFX.IsNull)
        {
            _eventInstance  = RuntimeManager.CreateInstance(_kmhLoopSFX);
            _eventInstance.set3DAttributes(transform.position.To3DAttributes());

            _eventInstance.start();
        }
    }

    private void VFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        _spawnedVFX = manuallyInitialized.GetComponent<VFXObject>();
    }

    private void StopFX()
    {
        if (_spawnedVFX != null)
        {
            _spawnedVFX.Stop();
            _spawnedVFX = null;
        }

        // Resets the stack parameter to zero along with stopping the loop.
        if(!_kmhParameterDescription.guid.IsNull)
        {
            RuntimeManager.StudioSystem.setParameterByID(_kmhParameterDescription.id, 0);
        }

        if(_eventInstance.isValid())
        {
            // Fades out, releases and clears the handle so isValid turns false and PlayFX can
            // create a fresh instance next time.
            _eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _eventInstance.release();
            _eventInstance.clearHandle();
        }
    }

    private void RarityChanged(ERarity oldRarity, ERarity newRarity)
    {
        // A positive interval means the passive is active; a deactivated passive keeps its -1
        // interval.
        if (_applicationInterval > 0)
        {
            _applicationInterval = new BeatSecondVariable(_stats.GetBuffedStat(EWeaponStatType.HitInterval).GetAmount(), true);
        }

        // Removal must come before CalculateBuffs, since it inverts the old rarity's per-stack
        // values that were actually applied.
        RemoveBuffs();

        CalculateBuffs();

        // Reapplies each kept stack at the new rarity's strength.
        for (int a = 0; a < _currentApplications; a++)
        {
            ApplyAllBuffs();
        }
    }

    private void CalculateBuffs()
    {
        _maxAmountOfApplications = _maxApplicationCount;

        _upgrades.Clear();

        if (_maxApplicationCount <= 0)
        {
            Log.PostError("KickstartMyHeart has no application count.");
        }
        else
        {
            foreach (ECharacterStatType stat in _statsToTryBuff)
            {
                EWeaponStatType wpnStat;

                switch(stat)
                {
                    // Health regen maps to the Healing weapon stat here instead of going through
                    // the general conversion.
                    case ECharacterStatType.HealthRegen:
                        wpnStat = EWeaponStatType.Healing;
                        break;

                    default:
                        wpnStat = PlayerSkills.CharacterToWeaponStat(stat);
                        break;
                }

                BaseStatUpgrade upgrade = _stats.GetBuffedStat(wpnStat).GetStatUpgrade();
                // Stats without a positive base or additive multiplier amount get no per-stack
                // upgrade.
                if (upgrade.BaseAmount > 0 || upgrade.AdditiveMultiplyAmount > 0)
                {
                    // Passes the share minus the whole: Healing base 5 over 10 stacks passes 0.5 −
                    // 5 = −4.5, which added to 5 leaves 0.5 per stack and 5 at full stacks.
                    float inverted = 1f / _maxApplicationCount;

                    if (upgrade.BaseAmount > 0)
                    {
                        upgrade.UpdateAmount(EValueScalingMethod.Additive, upgrade.BaseAmount * inverted - upgrade.BaseAmount, true);
                    }
                    else if (upgrade.AdditiveMultiplyAmount > 0)
                    {
                        upgrade.UpdateAmount(EValueScalingMethod.AddedMultiplicative, upgrade.AdditiveMultiplyAmount * inverted - upgrade.AdditiveMultiplyAmount, true);
                    }

                    if (_upgrades.ContainsKey(stat))
                    {
                        _upgrades[stat] = upgrade;
                    }
                    else
                    {
                        _upgrades.Add(stat, upgrade);
                    }
                }
            }
        }
        return;
    }

    private void ApplyAllBuffs()
    {
        foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> upgrade in _upgrades)
        {
            if (_playerStats != null)
            {
                _playerStats.UpdateStaticStatBuff(upgrade.Key, upgrade.Value);
            }
        }
    }

    public override void ActivatePassive()
    {
        IsActive = true;
        if(Hero.Instance != null)
        {
            _movement = Hero.Instance.HeroMovement;
            _movement.OnMovementStateChanged += OnMovementStateChanged;

            _playerStats = Hero.Instance.PlayerStats;
        }

        // Subscribed here and removed in DeactivatePassive and OnDestroy.
        OnRarityChanged += RarityChanged;

        // The interval is read from this passive's own HitInterval stat.
        _applicationInterval = new BeatSecondVariable(_stats.GetBuffedStat(EWeaponStatType.HitInterval).GetAmount(), true);

        CalculateBuffs();

        // The first stack comes one full interval after activation.
        _timeToNextApplication = (float)_applicationInterval.GetSeconds();

        // No grace timer yet; if the hero is already moving, Update freezes stacking until the
        // hero stops.
        _remainingMobileTime = -1;
    }

    private void OnMovementStateChanged(MovementState oldState, MovementState newState)
    {
        // Each start of movement restarts the full grace window.
        if(newState == MovementState.Moving)
        {
            _remainingMobileTime = _mobileTimeAllowed;
        }
        else
        {
            // Stopping cancels the grace timer, so stacks survive short movements; changes between
            // other states leave it alone.
            if(oldState == MovementState.Moving)
            {
                _remainingMobileTime = -1;
            }
        }
    }

    public override void DeactivatePassive()
    {
        IsActive = false;
        if (Hero.Instance != null && _movement != null)
        {
            _movement.OnMovementStateChanged -= OnMovementStateChanged;
        }

        // Stacks and effects are cleared before the timers are disabled, because RemoveBuff resets
        // _timeToNextApplication from the interval.
        RemoveBuff(0, false, EStatusType.None, null);
        _timeToNextApplication = -1;
        // A negative interval makes Update's stacking block and RarityChanged's interval refresh
        // do nothing.
        _applicationInterval = new BeatSecondVariable(-1, true);

        OnRarityChanged -= RarityChanged;
    }


    /// <summary>
    /// The parameters fit a damage-event signature and are unused; the callers here pass neutral
    /// values.
    /// </summary>
    private void RemoveBuff(float amount, bool crit, EStatusType status, GameObject a)
    {
        OnActivityChanged?.Invoke(0);

        RemoveBuffs();
        StopFX();

        // Restarts the full interval, so rebuilding stacks begins from scratch.
        _timeToNextApplication = (float)_applicationInterval.GetSeconds();

        // Zeroed only after RemoveBuffs, which sizes its inverse from the old count.
        _currentApplications = 0;
        OnStackCountChanged?.Invoke(_currentApplications);
    }

    private void RemoveBuffs()
    {
        // No stacks means nothing was applied and there is nothing to invert.
        if (_currentApplications != 0)
        {
            foreach (KeyValuePair<ECharacterStatType, BaseStatUpgrade> upgrade in _upgrades)
            {
                // The inverse of one stack is grown by (count − 1) more of itself and applied
                // once: 4 stacks of 0.5 gives −0.5 + 3 × −0.5 = −2.
                BaseStatUpgrade inv = upgrade.Value.GetInverted();

                if (upgrade.Value.BaseAmount > 0)
                {
                    inv.UpdateAmount(EValueScalingMethod.Additive, (_currentApplications - 1) * inv.BaseAmount, true);
                }
                else if (upgrade.Value.AdditiveMultiplyAmount > 0)
                {
                    inv.UpdateAmount(EValueScalingMethod.AddedMultiplicative, (_currentApplications - 1) * inv.AdditiveMultiplyAmount, true);
                }
                else if (upgrade.Value.MultiplyAmount != 1)
                {
                    inv.UpdateAmount(EValueScalingMethod.Multiplicative, Mathf.Pow(inv.AdditiveMultiplyAmount, _currentApplications - 1) * inv.AdditiveMultiplyAmount, true);
                }

                if (_playerStats != null)
                {
                    _playerStats.UpdateStaticStatBuff(upgrade.Key, inv);
                }
            }
        }
    }

    public override string GetStatsDescription(bool applyPlayerStats = true, ERarity rarity = ERarity.Common)
    {
        string str = base.GetStatsDescription(applyPlayerStats, rarity);

        LocalizationParamsManager paramManager = GameDataTouchpoint.Instance.LocalizationParameterManager;

        // The header goes in front of the base text before any stat lines are appended.
        if (!string.IsNullOrEmpty(_displayHeader.mTerm))
        {
            str = StringHelper.AddColor(_displayHeader.ToString(), "#43d18d") + "\n" + str;
        }

        foreach (ECharacterStatType stat in _statsToTryBuff)
        {
            EWeaponStatType wepStat;

            switch (stat)
            {
                case ECharacterStatType.HealthRegen:
                    wepStat = EWeaponStatType.Healing;
                    break;

                default:
                    wepStat = PlayerSkills.CharacterToWeaponStat(stat);
                    // Stats with no weapon counterpart are left out of the text.
                    if (wepStat == EWeaponStatType.Invalid)
                    {
                        continue;
                    }
                    break;
            }

            // Falls back to the base stat when no buffed upgrade exists; with neither, the stat is
            // skipped.
            BaseStatUpgrade upgrade = _stats.GetBuffedStat(wepStat).GetStatUpgrade();
            if (upgrade == null)
            {
                //Not all weapon stats are in player stats! If theres a player stat but not a weapon stat its probably not numeric.
                upgrade = _stats.GetBaseStat(wepStat).GetStatUpgrade();
                if (upgrade == null)
                {
                    continue;
                }
            }

            List<Dictionary<EWeaponStatType, BaseUpgrade>> dupeUpgrades = new List<Dictionary<EWeaponStatType, BaseUpgrade>>();
            // Modifications are added only when previewing a rarity other than Common and other
            // than the current one, so the current rarity's text uses the stat value unchanged.
            if (rarity != ERarity.Common && rarity != Rarity)
            {
                foreach (IUpgradeStats skill in _statUpgrades)
                {
                    Dictionary<EWeaponStatType, BaseUpgrade> mod = skill.GetModifications();
                    if (mod != null)
                    {
                        dupeUpgrades.Add(mod);
                    }
                }
            }

            foreach (Dictionary<EWeaponStatType, BaseUpgrade> dict in dupeUpgrades)
            {
                if (dict.ContainsKey(wepStat))
                {
                    BaseUpgrade upg = dict[wepStat];
                    upgrade.UpdateAmount(upg.ValueScalingMethod, upg.GetLevelUpgrade(rarity).Amount, true);
                }
            }

            // Shows base if nonzero, else the additive multiplier when the plain multiplier is 1,
            // else the multiplier.
            float val = upgrade.BaseAmount;
            string valStr = string.Empty;
            if (val == 0)
            {
                if (upgrade.MultiplyAmount == 1)
                {
                    val = upgrade.AdditiveMultiplyAmount;
                    valStr = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.AddedMultiplicative, val, true, wepStat);
                }
                else
                {
                    val = upgrade.MultiplyAmount;
                    valStr = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Multiplicative, val, true, wepStat);
                }
            }
            else
            {
                valStr = PlayerSkill.DisplayStringForUpgrade(EValueScalingMethod.Additive, val, true, wepStat);
            }

            // The localized weapon stat line reads its value from this parameter, so it is set
            // before the string is fetched.
            paramManager.SetParameterValue(wepStat.ToString(), valStr, false);

            LocalizedString locStr = GameDataTouchpoint.Instance.GetStringForWeaponStat(wepStat, true);
            str += locStr.ToString() + "\n";
        }

        return str;
    }

    public override int GetStackCount()
    {
        return _currentApplications;
    }
}
