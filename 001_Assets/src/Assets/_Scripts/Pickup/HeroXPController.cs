/*
 * Tracks the hero's run experience, level, run currency and meta items, and builds and applies the
 * level-up choice lists. Drops entering the trigger collider on the pickup layers are told to move
 * toward the hero. UpdateExperience scales and adds XP, and on reaching the threshold starts a
 * beat-timed coroutine whose callback, Levelup, raises the level and asks PaceController to pause.
 * Choices flow from GetLevelupChoices through SelectSin and GetChoices to SelectChoice, which
 * share CurrentSin, _isNew, _couldBeFinal and the in-progress and completed sin lists. Stat values
 * are read in Start and kept current through the stats' OnStatChanged event.
 */
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using Peldedex.Logs;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Start fetches the required CircleCollider2D, and its radius serves as the pickup range.
/// </summary>
[RequireComponent(typeof(CircleCollider2D))]
public class HeroXPController : Sirenix.OdinInspector.SerializedMonoBehaviour
{
    #region Variables

    //Constants

    /// <summary>
    /// Constant for setting 100% value
    /// </summary>
    private const float PERCENT_100 = 100;

    /// <summary>
    /// Constant percent conversion
    /// </summary>
    private const float PERCENT_CONVERSION = 0.01f;

    /// <summary>
    /// Constant for maximum selected sins
    /// </summary>
    private const int MAX_SELECTED_SINS = 3;

    /// <summary>
    /// Constant for maximum upgrade slots
    /// </summary>
    private const int MAX_UPGRADE_SLOTS = 3;

    /// <summary>
    /// Constant for maximum level choices
    /// </summary>
    private const int MAX_LEVEL_CHOICES = 3;

    /// <summary>
    /// Constant for uncommon chance
    /// </summary>
    private const float UNCOMMON_CHANCE = 0.1f;

    /// <summary>
    /// Constant for rare chance
    /// </summary>
    private const float RARE_CHANCE = 0.03f;

    /// <summary>
    /// Constant for epic chance
    /// </summary>
    private const float EPIC_CHANCE = 0.01f;

    /// <summary>
    /// Constant for mythic chance
    /// </summary>
    private const float MYTHIC_CHANCE = -0.01f;

    /// <summary>
    /// Constant for legendary chance
    /// </summary>
    private const float LEGENDARY_CHANCE = -10;

    /// <summary>
    /// Constant for demonic chance
    /// </summary>
    private const float DEMONIC_CHANCE = -10;

    /// <summary>
    /// Constant for XP scaling levels
    /// </summary>
    private const int XP_SCALING_LEVEL = 20;

    /// <summary>
    /// Constant for base upgrade chance
    /// </summary>
    private const float UPGRADE_BASE_CHANCE = 0.33f;

    /// <summary>
    /// Constant for luck modifier of upgrade
    /// </summary>
    private const float UPGRADE_LUCK_MODIFIER = 0.05f;

    /// <summary>
    /// Constant for luck modifier of rarity
    /// </summary>
    private const float RARITY_LUCK_MODIFIER = 0.01f;

    /// <summary>
    /// Constant for beat of levelup
    /// </summary>
    private const float LEVELUP_BEAT_OFFSET = 0.02f;

    /// <summary>
    /// Gives picked sins
    /// </summary>
    public List<ESin> PickedSins
    {
        // Returns a new list on each call, with in-progress sins first and completed sins after,
        // so changing it leaves the internal lists untouched.
        get
        {
            List<ESin> sins = new List<ESin>(_sinsInProgress);
            sins.AddRange(_completedSins);

            return sins;
        }
    }

    /// <summary>
    /// Returns current sin
    /// </summary>
    public ESin CurrentSin { get; private set; }

    /// <summary>
    /// Returns modifier for experience
    /// </summary>
    public float ExperienceDifficultyModifier { get; set; }

    /// <summary>
    /// Returns modifier for upgrade rarity
    /// </summary>
    public float RarityUpgradeModifier { get; set; }

    /// <summary>
    /// Readonly ifdeclarator for preparing level up
    /// </summary>
    public bool IsPreparingLevelup
    {
        get
        {
            // True while the level-up coroutine handle is held; Levelup sets it back to null at
            // the end of the sequence.
            return _delayedLevelup != null;
        }
    }

    /// <summary>
    /// Gives if game is leveling up
    /// </summary>
    public bool IsLevelingUp { get; set; }

    /// <summary>
    /// Gives if game is treasure chesting
    /// </summary>
    public bool IsTreasureChesting { get; set; }

    /// <summary>
    /// Gives current level
    /// </summary>
    public int CurrentLevel { get; private set; }

    /// <summary>
    /// Delegate for level up
    /// </summary>
    public delegate void OnLevelUpEvent();

    /// <summary>
    /// Level up event
    /// </summary>
    public OnLevelUpEvent OnLevelup;

    /// <summary>
    /// Delegate for exp change
    /// </summary>
    /// <param name="percentageFill">Percentage of filled exp bar</param>
    public delegate void OnExpModifiedEvent(float percentageFill);

    /// <summary>
    /// Exp change event
    /// </summary>
    public OnExpModifiedEvent OnExpModified;

    /// <summary>
    /// Delegate for int change of currency
    /// </summary>
    /// <param name="intNumber">Currency value</param>
    public delegate void OnIntChangedEvent(int intNumber);

    /// <summary>
    /// Event for currency change
    /// </summary>
    public OnIntChangedEvent OnRunCurrenyChanged;

    /// <summary>
    /// Delegate for meta change
    /// </summary>
    /// <param name="dropType">Meta drop type</param>
    /// <param name="intNumber">Number of meta items</param>
    public delegate void OnMetaChangedEvent(ECurrencyType dropType, int intNumber);

    /// <summary>
    /// Event for meta item change
    /// </summary>
    public OnMetaChangedEvent OnRunMetaItemChanged;

    /// <summary>
    /// Delegate for treasure acquisition
    /// </summary>
    /// <param name="data">Data of acquired treasure</param>
    public delegate void OnTreasureAquiredEvent(ChestData data);

    /// <summary>
    /// Treasure event
    /// </summary>
    public OnTreasureAquiredEvent OnTreasureAquired;

    /// <summary>
    /// Stats supply pickup range, bonuses and luck; skills supply the owned passives and weapons
    /// that the choice builders read and change.
    /// </summary>
    [Header("Required linked components")]

    /// <summary>
    /// Player skills ref
    /// </summary>
    [SerializeField]
    PlayerSkills _playerSkills;

    /// <summary>
    /// Player stats ref
    /// </summary>
    [SerializeField]
    PlayerCharacterStats _playerStats;

    /// <summary>
    /// OnTriggerEnter2D tests the other object's layer bit against this mask.
    /// </summary>
    [Header("Pickup")]

    [SerializeField]
    LayerMask _pickupLayer;

    /// <summary>
    /// These three values feed CalculateXPTreshold; the gain increase is applied once per 20
    /// levels.
    /// </summary>
    [Header("Leveling")]

    /// <summary>
    /// Initial experience requirement
    /// </summary>
    [SerializeField]
    int _baseExperienceRequired;

    /// <summary>
    /// Base amount of exp to gather
    /// </summary>
    [SerializeField]
    int _baseExperienceGain;

    /// <summary>
    /// Exp requirement increase per 20th level
    /// </summary>
    [SerializeField, Range(0, 1)]
    float _experienceGainIncrease;

    /// <summary>
    /// Both chances are compared with a roll from 0 to 100 in SelectSin, so they are percentages.
    /// </summary>
    [Header("Level upgrades")]

    /// <summary>
    /// Devil chance
    /// </summary>
    [SerializeField, Range(0, 100)]
    float _devilChance;

    /// <summary>
    /// Chance for new sin
    /// </summary>
    [SerializeField, Range(0, 100)]
    float _newSinChance;

    /// <summary>
    /// These amounts are offered as the heal and currency choices when no sin is available;
    /// SelectChoice casts the currency amount to int.
    /// </summary>
    [Header("Level upgrades the last upgrades")]

    /// <summary>
    /// Healing integer
    /// </summary>
    [SerializeField]
    float _healAmount;

    /// <summary>
    /// Currency integer
    /// </summary>
    [SerializeField]
    float _currencyAmount;

    #region Sounds and visuals

    /// <summary>
    /// The anticipation effects spawn _anticipationDuration before a beat. With a parent set, the
    /// offset is passed unchanged; without one, it is added to the hero's position.
    /// </summary>
    [Header("Anticipation FX parameters")]

    /// <summary>
    /// Anticipation duration
    /// </summary>
    [SerializeField]
    float _anticipationDuration;

    [SerializeField]
    protected Transform _anticipationParent;

    [SerializeField]
    protected Vector2 _anticipationSpawnOffset;

    [SerializeField]
    protected Vector3 _anticipationSpawnScale;

    /// <summary>
    /// Anticipation VFX
    /// </summary>
    [SerializeField]
    protected PoolableObjectReference _anticipationVFX;

    /// <summary>
    /// Anticipation SFX
    /// </summary>
    [SerializeField]
    protected EventReference _anticipationSFX;

    /// <summary>
    /// The decay effects spawn just before the beat that follows the anticipation, using the same
    /// rule for parent and offset.
    /// </summary>
    [Header("Decay FX parameters")]

    [SerializeField]
    protected Transform _decayParent;

    [SerializeField]
    protected Vector2 _decaySpawnOffset;

    [SerializeField]
    protected Vector3 _decaySpawnScale;

    /// <summary>
    /// Decay VFX
    /// </summary>
    [SerializeField]
    protected PoolableObjectReference _decayVFX;

    /// <summary>
    /// Decay SFX
    /// </summary>
    [SerializeField]
    protected EventReference _decaySFX;

    /// <summary>
    /// FMOD parameter name, resolved to a description in Start; UpdateExperience sets it to the
    /// level's fill fraction.
    /// </summary>
    [Header("SFX parameters")]

    /// <summary>
    /// Exp parameter
    /// </summary>
    [SerializeField, ParamRef]
    string _expParameter;

    #endregion

    /// <summary>
    /// New currency
    /// </summary>
    int _newCurrency;

    /// <summary>
    /// New bass extract
    /// </summary>
    int _newMetaBassExtract;

    /// <summary>
    /// New rhythm powder
    /// </summary>
    int _newMetaRhythmPowder;

    /// <summary>
    /// New scream essence
    /// </summary>
    int _newMetaScreamEssence;

    /// <summary>
    /// New shredding oil
    /// </summary>
    int _newMetaShreddingOil;

    /// <summary>
    /// Current xp
    /// </summary>
    float _currentXP;

    /// <summary>
    /// Additional xp gain modifier
    /// </summary>
    float _experienceBonusModifier;

    /// <summary>
    /// Additional currency gain modifier
    /// </summary>
    float _currencyBonusModifier;

    /// <summary>
    /// XP to level up
    /// </summary>
    int _xpTreshold;

    /// <summary>
    /// XP of last level up
    /// </summary>
    int _lastTreshold;

    /// <summary>
    /// Pickup collider ref
    /// </summary>
    CircleCollider2D _pickupCollider;

    /// <summary>
    /// Already gathered sins
    /// </summary>
    List<ESin> _sinsInProgress;

    /// <summary>
    /// Fully acquired sins
    /// </summary>
    List<ESin> _completedSins;

    /// <summary>
    /// Gives if devil was acquired
    /// </summary>
    bool _isDevilComplete;

    /// <summary>
    /// Gives if devil is new
    /// </summary>
    bool _isDevilNew;

    /// <summary>
    /// Gives if it is new
    /// </summary>
    bool _isNew;

    /// <summary>
    /// Gives if upgrades can be final
    /// </summary>
    bool _couldBeFinal;

    /// <summary>
    /// Current character luck
    /// </summary>
    float _luck;

    /// <summary>
    /// Variable for level up
    /// </summary>
    Coroutine _delayedLevelup;

    /// <summary>
    /// Description of exp parameter
    /// </summary>
    PARAMETER_DESCRIPTION _expParameterDescription;

    /// <summary>
    /// Chances of rarity
    /// </summary>
    [SerializeField] Dictionary<ERarity, float> _rarityChances;

    #endregion

    #region Init

    /// <summary>
    /// Start
    /// </summary>
    private void Start()
    {
        //Fetch collider
        _pickupCollider = gameObject.GetComponent<CircleCollider2D>();
        // OnStatsChanged keeps this radius in sync when the pickup range stat changes.
        _pickupCollider.radius = _playerStats.GetBuffedStat(ECharacterStatType.PickupRange).GetAmount();

        // Bonus stats are percentages turned into multipliers, so 120 becomes 1.2.
        // UpdateExperience multiplies XP by this value directly, so a stat of 100 leaves XP
        // unchanged.
        _experienceBonusModifier = _playerStats.GetBuffedStat(ECharacterStatType.ExperienceBonus).GetAmount() * PERCENT_CONVERSION;
        _currencyBonusModifier = _playerStats.GetBuffedStat(ECharacterStatType.CurrencyBonus).GetAmount() * PERCENT_CONVERSION;
        // Luck stays raw; 100 is the neutral point for the luck offsets in GetChoices and
        // GetRarity.
        _luck = _playerStats.GetBuffedStat(ECharacterStatType.Luck).GetAmount();

        // CurrentLevel starts at 0, where both thresholds are 0, so the first UpdateExperience
        // call already meets the threshold and starts a level-up. ExperienceDifficultyModifier is
        // read anew on each recalculation.
        RefreshXPTreshold();

        // The matching unsubscribe is in OnDestroy.
        _playerStats.OnStatChanged += OnStatsChanged;

        // Without a parameter name the description is not fetched, and UpdateExperience skips the
        // parameter when the description's guid is null.
        if (!string.IsNullOrEmpty(_expParameter))
        {
            RuntimeManager.StudioSystem.getParameterDescriptionByName(_expParameter, out _expParameterDescription);
        }
    }

    /// <summary>
    /// On destroy unsubscribe
    /// </summary>
    private void OnDestroy()
    {
        _playerStats.OnStatChanged -= OnStatsChanged;
    }

    #endregion

    /// <summary>
    /// Method for killing Hero exp mechanics
    /// </summary>
    public void Kill()
    {
        // With the collider disabled, no new drops are attracted. With both modifiers at 0,
        // UpdateExperience adds nothing, and ChangeCurrency turns a gain of 10 into 10 + (int)(10
        // * -1) = 0. Negative currency changes still apply.
        _pickupCollider.enabled = false;
        _currencyBonusModifier = 0;
        _experienceBonusModifier = 0;
    }

    #region Stat Setters

    /// <summary>
    /// Method for changing stats
    /// </summary>
    /// <param name="type">Stat type to change</param>
    private void OnStatsChanged(ECharacterStatType type)
    {
        // Only these four stat types are handled; changes to any other stat are ignored.
        if (type == ECharacterStatType.PickupRange)
        {
            _pickupCollider.radius = _playerStats.GetBuffedStat(type).GetAmount();
        }

        if (type == ECharacterStatType.ExperienceBonus)
        {
            _experienceBonusModifier = _playerStats.GetBuffedStat(type).GetAmount() * PERCENT_CONVERSION;
        }

        if (type == ECharacterStatType.CurrencyBonus)
        {
            _currencyBonusModifier = _playerStats.GetBuffedStat(type).GetAmount() * PERCENT_CONVERSION;
        }

        if (type == ECharacterStatType.Luck)
        {
            _luck = _playerStats.GetBuffedStat(type).GetAmount();
        }
    }

    /// <summary>
    /// Method for getting new currency
    /// </summary>
    /// <param name="type">Currency type</param>
    /// <returns>New currency value</returns>
    public int GetNewCurrency(ECurrencyType type)
    {
        // Returns the amounts gathered during this run. Invalid and unlisted types give 0.
        switch (type)
        {
            case ECurrencyType.Currency:
                return _newCurrency;
            case ECurrencyType.MetaBassExtract:
                return _newMetaBassExtract;
            case ECurrencyType.MetaRhythmPowder:
                return _newMetaRhythmPowder;
            case ECurrencyType.MetaScreamEssence:
                return _newMetaScreamEssence;
            case ECurrencyType.MetaShreddingOil:
                return _newMetaShreddingOil;
            case ECurrencyType.Invalid:
            default:
                return 0;
        }
    }

    /// <summary>
    /// Method for changing currency
    /// </summary>
    /// <param name="diff">Difference</param>
    public void ChangeCurrency(int diff)
    {
        // Only gains are scaled, and the cast truncates. A gain of 7 with a modifier of 1.15
        // becomes 7 + (int)(1.05) = 8. Negative changes pass through unchanged.
        if (diff > 0)
        {
            diff += (int)(diff * (_currencyBonusModifier - 1));
        }

        _newCurrency += diff;

        // Listeners receive the running total, not the change.
        OnRunCurrenyChanged?.Invoke(_newCurrency);

        if (diff > 0)
        {
            // CurrencyTotal counts gains only, while Currency records the net change, spending
            // included.
            StatisticsHelper.AddInt("CurrencyTotal", diff, true);
        }

        StatisticsHelper.AddInt("Currency", diff, true);
    }

    /// <summary>
    /// Method for changing meta
    /// </summary>
    /// <param name="dropType">Drop type</param>
    /// <param name="diff">Difference</param>
    public void ChangeMeta(EDropType dropType, int diff)
    {
        // Meta gains are not scaled by any bonus. Each case updates its counter, notifies with the
        // new total and records the change; drop types outside these four cases are ignored.
        switch (dropType)
        {
            case EDropType.BassExtract:
                _newMetaBassExtract += diff;
                OnRunMetaItemChanged?.Invoke(ECurrencyType.MetaBassExtract, _newMetaBassExtract);
                StatisticsHelper.AddInt("BassExtract", diff, true);
                break;
            case EDropType.RhythmPowder:
                _newMetaRhythmPowder += diff;
                OnRunMetaItemChanged?.Invoke(ECurrencyType.MetaRhythmPowder, _newMetaRhythmPowder);
                StatisticsHelper.AddInt("RhythmPowder", diff, true);
                break;
            case EDropType.ScreamEssence:
                _newMetaScreamEssence += diff;
                OnRunMetaItemChanged?.Invoke(ECurrencyType.MetaScreamEssence, _newMetaScreamEssence);
                StatisticsHelper.AddInt("ScreamEssence", diff, true);
                break;
            case EDropType.ShreddingOil:
                _newMetaShreddingOil += diff;
                OnRunMetaItemChanged?.Invoke(ECurrencyType.MetaShreddingOil, _newMetaShreddingOil);
                StatisticsHelper.AddInt("ShreddingOil", diff, true);
                break;
        }
    }

    #endregion

    #region Experience and Levels

    /// <summary>
    /// Method for refreshing xp borders
    /// </summary>
    private void RefreshXPTreshold()
    {
        // _lastTreshold is the cumulative XP at which the current level began, and _xpTreshold is
        // where it ends. The fill fraction reported elsewhere is (_currentXP - _lastTreshold) /
        // (_xpTreshold - _lastTreshold).
        _xpTreshold = CalculateXPTreshold(CurrentLevel);
        _lastTreshold = CalculateXPTreshold(CurrentLevel - 1);
    }

    /// <summary>
    /// Method for calculating xp
    /// </summary>
    /// <param name="level">Param level</param>
    /// <returns>XP integer</returns>
    private int CalculateXPTreshold(int level)
    {
        // Levels of 0 or below need no XP, so the band for level 1 starts at 0.
        if (level <= 0)
        {
            return 0;
        }

        // The result is cumulative. With required 100, gain 20 and difficulty 1, level 1 gives
        // 100, level 2 gives 100 + 120 = 220, and level 3 gives 220 + 140 = 360.
        int sums = _baseExperienceRequired;
        int current = _baseExperienceRequired + _baseExperienceGain;
        int diff = (int)(_baseExperienceGain * ExperienceDifficultyModifier);

        for (int i = 1; i < level; i++)
        {
            sums += current;

            // This is true when i is 19, 39 and so on. The per-level step then grows by gain ×
            // increase × difficulty, which first raises the amount added for level 21.
            if (i % XP_SCALING_LEVEL == XP_SCALING_LEVEL - 1)
            {
                // Each increment is truncated to int, so a gain of 15 with a difficulty of 1.1
                // yields a step of 16, not 16.5.
                diff += (int)(_baseExperienceGain * _experienceGainIncrease * ExperienceDifficultyModifier);
            }

            current += diff;
        }

        return sums;
    }

    /// <summary>
    /// Tries to consume multi level
    /// </summary>
    /// <returns>Gives answer if consuming was a success</returns>
    public bool TryConsumeMultiLevel()
    {
        // Consumes one level at once, with no visuals, immunity or pause, and leaves
        // _delayedLevelup alone. Returns true after each level, so repeated calls use up surplus
        // XP one level at a time.
        if (_currentXP >= _xpTreshold)
        {
            CurrentLevel++;
            RefreshXPTreshold();
            OnLevelup?.Invoke();
            StatisticsHelper.AddInt("LevelsAquired", 1, true);
            // Measured against the new band, this fraction can exceed 1 while XP still passes the
            // new threshold.
            OnExpModified?.Invoke((float)(_currentXP - _lastTreshold) / (_xpTreshold - _lastTreshold));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Method for leveling up character
    /// </summary>
    /// <param name="levels">Levels count</param>
    public void LevelUp(int levels)
    {
        // Sets XP to the threshold of level CurrentLevel + levels - 1 instead of adding to it. At
        // level 3 with levels 2, XP becomes threshold(4), which meets the level-3 threshold and
        // then exactly the level-4 one, giving two levels once they are consumed.
        // UpdateExperience(0) adds nothing and only runs the threshold checks.
        if (levels > 0)
        {
            _currentXP = CalculateXPTreshold(CurrentLevel + levels - 1);
            UpdateExperience(0);
        }
    }

    /// <summary>
    /// Method for updating experience
    /// </summary>
    /// <param name="amount">Diff</param>
    public void UpdateExperience(float amount)
    {
        // The amount is scaled before it is added, and there is no lower bound on _currentXP for
        // negative amounts.
        amount *= _experienceBonusModifier;
        _currentXP += amount;

        if (!_expParameterDescription.guid.IsNull)
        {
            // The FMOD parameter receives the same fraction that OnExpModified reports.
            RuntimeManager.StudioSystem.setParameterByID(_expParameterDescription.id, (float)(_currentXP - _lastTreshold) / (_xpTreshold - _lastTreshold));
        }

        // Only one level-up sequence runs at a time. XP gained during it accumulates and stays for
        // TryConsumeMultiLevel or a later UpdateExperience.
        if (_currentXP >= _xpTreshold && _delayedLevelup == null)
        {
            // Levelup is passed as the callback, so the level only rises after the beat-timed
            // effects finish.
            _delayedLevelup = StartCoroutine(PlayLevelupVisuals(Levelup));
        }

        OnExpModified?.Invoke((float)(_currentXP - _lastTreshold) / (_xpTreshold - _lastTreshold));
    }

    /// <summary>
    /// Method for leveling up
    /// </summary>
    private void Levelup()
    {
        // The threshold refresh must follow the increment so the band and fraction match the new
        // level. Clearing the handle last lets the next UpdateExperience start another sequence.
        CurrentLevel++;
        RefreshXPTreshold();
        OnLevelup?.Invoke();
        Hero.Instance.HeroHealth.IsImmune = false;
        PaceController.Instance.PauseGame(true);
        OnExpModified?.Invoke((float)(_currentXP - _lastTreshold) / (_xpTreshold - _lastTreshold));
        StatisticsHelper.AddInt("LevelsAquired", 1, true);
        _delayedLevelup = null;
    }

    /// <summary>
    /// Visual effect of level up
    /// </summary>
    /// <param name="callback">Callback</param>
    /// <param name="onImpact">Impact action</param>
    /// <returns></returns>
    public IEnumerator PlayLevelupVisuals(UnityAction callback = null, UnityAction onImpact = null)
    {
        // Nothing in this class sets this back to false; it is only exposed through its public
        // setter.
        IsLevelingUp = true;

        // Waits one frame at a time until any boss spawn finishes before the sequence begins.
        if (BossSpawner.Instance != null)
        {
            yield return new WaitUntil(delegate ()
            {
                return !BossSpawner.Instance.IsSpawning;
            });
        }

        // The hero is immune from here until the decay effects are spawned.
        Hero.Instance.HeroHealth.IsImmune = true;

        // Without a PaceController there is no beat to sync to. Immunity is cleared and the
        // coroutine ends without running onImpact or the callback.
        if (PaceController.Instance == null)
        {
            Hero.Instance.HeroHealth.IsImmune = false;
            yield break;
        }

        // Finds when to start so anticipation ends on a beat. Example: next beat in 0.1 s,
        // anticipation 0.4 s and a 0.5 s beat interval give -0.3, raised to 0.2. The interval
        // check keeps the loop from running forever when the interval is 0.
        float duration = PaceController.Instance.TimeToNextUnscaledBeatAbsolute - _anticipationDuration;
        while (duration < 0f && PaceController.Instance.TimeBetweenBeats > 0f)
        {
            duration += PaceController.Instance.TimeBetweenBeats;
        }

        // A realtime wait, so a zero time scale does not stall the sequence.
        yield return new WaitForSecondsRealtime(duration);

        // PaceController is checked again because it may be gone after the wait.
        if (PaceController.Instance == null)
        {
            Hero.Instance.HeroHealth.IsImmune = false;
            yield break;
        }

        if (!_anticipationSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_anticipationSFX, transform.position);
        }

        if (_anticipationVFX != null)
        {
            // VFXSpawned is called with the spawned object.
            PooledObjects.Instance.AcquireObject(_anticipationVFX, new VFXContext(gameObject, _anticipationParent != null ? (Vector3)_anticipationSpawnOffset : transform.position + (Vector3)_anticipationSpawnOffset, Quaternion.identity, _anticipationSpawnScale, _anticipationParent), VFXSpawned);
        }

        // onImpact fires together with the anticipation effects, before the wait for the decay.
        onImpact?.Invoke();

        // Ends the wait 0.02 s before the next beat, so the decay effects land just ahead of it.
        yield return new WaitForSecondsRealtime(PaceController.Instance.TimeToNextUnscaledBeatAbsolute - LEVELUP_BEAT_OFFSET);

        if (!_decaySFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_decaySFX, transform.position);
        }

        if (_decayVFX != null)
        {
            PooledObjects.Instance.AcquireObject(_decayVFX, new VFXContext(gameObject, _decayParent != null ? (Vector3)_decaySpawnOffset : transform.position + (Vector3)_decaySpawnOffset, Quaternion.identity, _decaySpawnScale, _decayParent), VFXSpawned);
        }

        // Immunity ends before the callback; Levelup also clears it.
        Hero.Instance.HeroHealth.IsImmune = false;
        callback?.Invoke();
    }

    /// <summary>
    /// Callback when vfx spawned
    /// </summary>
    /// <param name="manuallyInitialized">Manually initialized</param>
    private void VFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        // Looping effects have SoftDestroy called on them as soon as they spawn; other effects are
        // left to run.
        if (manuallyInitialized.TryGetComponent<VFXObject>(out VFXObject vfx) && vfx.Loops)
        {
            manuallyInitialized.SoftDestroy();
        }
    }

    /// <summary>
    /// Pickup collider triggered
    /// </summary>
    /// <param name="collision">Colliding collider</param>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The first test checks that the other object's layer bit is set in _pickupLayer. Only
        // objects with an ExpDrop are then told to move toward this transform.
        if (((_pickupLayer) & (1 << collision.gameObject.layer)) != 0 && collision.TryGetComponent<ExpDrop>(out ExpDrop drop))
        {
            drop.ActivateMove(transform);
        }
    }

    #endregion

    #region Level Choices

    /// <summary>
    /// Method for returning levelup choices
    /// </summary>
    /// <param name="sin">Current sin</param>
    /// <param name="isNew">Gives if it is new</param>
    /// <returns>List of changes</returns>
    public List<LevelChoice> GetLevelupChoices(ref ESin sin, ref bool isNew)
    {
        // The sin written back is CurrentSin as set inside GetChoices, and _isNew comes from
        // SelectSin. After this, one of the returned choices is passed to SelectChoice.
        List<LevelChoice> choices = GetChoices(SelectSin());
        sin = CurrentSin;
        isNew = _isNew;
        return choices;
    }

    /// <summary>
    /// Method for selecting new sin
    /// </summary>
    /// <returns>New SinSCO</returns>
    private SinSCO SelectSin()
    {
        SinSCO selected = null;

        // Returning null makes GetChoices offer the heal and currency choices.
        if (GameDataTouchpoint.Instance == null || GameDataTouchpoint.Instance.GameData == null || GameDataTouchpoint.Instance.GameData.SinPool == null)
        {
            Log.PostError("No game data touchpoint or sin pool");
            return null;
        }

        int sinPoolSize = GameDataTouchpoint.Instance.GameData.SinPool.Count;

        // The lists are created on the first selection.
        if (_sinsInProgress == null)
        {
            _sinsInProgress = new List<ESin>();
        }

        if (_completedSins == null)
        {
            _completedSins = new List<ESin>();
        }

        // First pick of the run. When CurrentSin is set and the pool holds more than one sin, the
        // exclusive upper bound leaves out the last index, so index + 1 is always a valid
        // substitute. Example: with a pool of 4, indices 0 to 2 are rolled, and if pool[1] is the
        // current sin, pool[2] is returned.
        if (_sinsInProgress.Count + _completedSins.Count == 0)
        {
            int selectedIndex = UnityEngine.Random.Range(0, CurrentSin != ESin.Invalid && sinPoolSize > 1 ? sinPoolSize - 1 : sinPoolSize);
            _isNew = true;
            selected = GameDataTouchpoint.Instance.GameData.SinPool[selectedIndex];

            if (selected.Sin != CurrentSin || sinPoolSize <= 1)
            {
                return selected;
            }
            else if (sinPoolSize > selectedIndex + 1)
            {
                return GameDataTouchpoint.Instance.GameData.SinPool[selectedIndex + 1];
            }
            else
            {
                // After this warning, selection continues with the branches below.
                Log.PostWarning("Something went wrong in the sin selection");
            }
        }

        // All sins count as picked once three are completed or every pool entry is completed.
        bool isAllPicked = _completedSins.Count == MAX_SELECTED_SINS || _completedSins.Count == GameDataTouchpoint.Instance.GameData.SinPool.Count;

        if (isAllPicked && _isDevilComplete)
        {
            // With every sin and the devil complete, null is returned and GetChoices falls back to
            // the heal and currency choices.
            _isNew = false;
            return null;
        }
        else if ((Random.Range(0, PERCENT_100) <= _devilChance && CurrentSin != ESin.Devil && sinPoolSize != 0 || isAllPicked) && !_isDevilComplete && GameDataTouchpoint.Instance.GameData.DevilPool != null)
        {
            // Reached when the percentage roll is at or below _devilChance (and the current sin
            // isn't the devil), or when all sins are picked; never once the devil is complete.
            // _isNew takes _isDevilNew's value, which is then cleared, so later devil picks count
            // as not new.
            _isNew = _isDevilNew;
            _isDevilNew = false;
            return GameDataTouchpoint.Instance.GameData.DevilPool;
        }

        int inProgressCount = _sinsInProgress.Count;

        // A new sin is considered only while fewer than three sins are in progress or completed.
        if (inProgressCount + _completedSins.Count < MAX_SELECTED_SINS)
        {
            float doNew = Random.Range(0, PERCENT_100);

            // This counts unpicked sins, minus one when CurrentSin is an unpicked normal sin,
            // because the Find below skips it. Example: a pool of 7 with one sin in progress and
            // CurrentSin another unpicked sin gives 5.
            int pickableCount = GameDataTouchpoint.Instance.GameData.SinPool.Count - inProgressCount - _completedSins.Count;

            if (CurrentSin != ESin.Invalid && !_sinsInProgress.Contains(CurrentSin) && CurrentSin != ESin.Devil)
            {
                pickableCount--;
            }

            // A new sin is forced when the only sin in progress is the current one, so a different
            // sin is offered. Because && binds before ||, otherwise only the roll against
            // _newSinChance decides.
            if (doNew < _newSinChance || inProgressCount == 1 && CurrentSin == _sinsInProgress[0])
            {
                if (pickableCount > 0)
                {
                    // The bound is reduced by one when CurrentSin is set and more than one sin is
                    // pickable, so selectedIndex + 1 stays in range for the retry below.
                    int selectedIndex = UnityEngine.Random.Range(0, CurrentSin != ESin.Invalid && pickableCount > 1 ? pickableCount - 1 : pickableCount);
                    // The copy is needed because the lambda decrements it on every eligible entry.
                    // Find returns the eligible sin at that zero-based position, so an index of 2
                    // gives the third eligible sin, with null entries skipped.
                    int newSinIndexModifiable = selectedIndex;

                    _isNew = true;
                    selected = GameDataTouchpoint.Instance.GameData.SinPool.Find(delegate (SinSCO sin)
                    {
                        if (sin != null && !_sinsInProgress.Contains(sin.Sin) && !_completedSins.Contains(sin.Sin) && sin.Sin != CurrentSin && newSinIndexModifiable-- <= 0)
                        {
                            return true;
                        }

                        return false;
                    });

                    // The sin is accepted when one was found that differs from the current sin, or
                    // when there is at most one candidate.
                    if ((selected != null && selected.Sin != CurrentSin) || pickableCount <= 1)
                    {
                        return selected;
                    }
                    else if (pickableCount > selectedIndex + 1)
                    {
                        // The retry moves to the next index; this second Find does not exclude
                        // CurrentSin.
                        selectedIndex++;
                        newSinIndexModifiable = selectedIndex;

                        return GameDataTouchpoint.Instance.GameData.SinPool.Find(delegate (SinSCO sin)
                        {
                            if (sin != null && !_sinsInProgress.Contains(sin.Sin) && !_completedSins.Contains(sin.Sin) && newSinIndexModifiable-- <= 0)
                            {
                                return true;
                            }

                            return false;
                        });
                    }
                    else
                    {
                        // After this warning, selection falls through to picking among the sins in
                        // progress.
                        Log.PostWarning("Something went wrong in the sin selection");
                    }
                }
            }
        }

        // The same exclusive-bound trick applies to sins in progress. With none in progress,
        // Range(0, 0) returns 0, the selection fails and the method returns null after a warning.
        int selectedProgIndex = UnityEngine.Random.Range(0, CurrentSin != ESin.Invalid && inProgressCount > 1 ? inProgressCount - 1 : inProgressCount);
        _isNew = false;

        bool selectionFound = selectedProgIndex >= 0 && _sinsInProgress.Count > selectedProgIndex;
        if (selectionFound)
        {
            selected = GameDataTouchpoint.Instance.GetSCOForSin(_sinsInProgress[selectedProgIndex]);
        }

        // If the roll hit the current sin and more sins are in progress, the next entry is used.
        if (selectionFound && (selected.Sin != CurrentSin || inProgressCount <= 1))
        {
            return selected;
        }
        else if (inProgressCount > selectedProgIndex + 1)
        {
            return GameDataTouchpoint.Instance.GetSCOForSin(_sinsInProgress[selectedProgIndex + 1]);
        }
        else
        {
            Log.PostWarning("Something went wrong in the sin selection");
        }

        return null;
    }

    /// <summary>
    /// Method for returning level choices
    /// </summary>
    /// <param name="sin">Current sin</param>
    /// <param name="previousChoices">Previous choices</param>
    /// <returns>List of level choices</returns>
    public List<LevelChoice> GetChoices(SinSCO sin, List<LevelChoice> previousChoices = null)
    {
        // tempLevels is a copy of the earlier choices. They are removed from the fresh candidates
        // and used as the last filler, and the copy keeps the caller's list unchanged.
        List<LevelChoice> tempLevels = new List<LevelChoice>(previousChoices != null ? previousChoices.Count : 0);

        if (previousChoices != null)
        {
            tempLevels.AddRange(previousChoices);
        }

        List<LevelChoice> upgradeChoices = new List<LevelChoice>();
        List<LevelChoice> finalChoices = new List<LevelChoice>();

        // _couldBeFinal only narrows from here. It stays true only if exactly one upgrade
        // candidate exists, every candidate is Legendary, and no new weapon or passive is offered;
        // SelectChoice then completes the sin.
        _couldBeFinal = true;
        int passiveCount = _playerSkills.PassiveCount;
        List<LevelChoice> newChoices = new List<LevelChoice>();
        // Null slots in ActiveWeapons are skipped, so activeCount counts weapons actually
        // equipped.
        int activeCount = _playerSkills.ActiveWeapons.Where(delegate (PlayerActive weapon)
        {
            return weapon != null;
        }).Count();

        if (sin != null)
        {
            // SelectChoice applies the pick against this sin.
            CurrentSin = sin.Sin;

            if (passiveCount > 0)
            {
                foreach (PlayerPassive passive in _playerSkills.Passives)
                {
                    // Demonic items are never offered as upgrades.
                    if (passive != null && passive.Sin == CurrentSin && passive.Rarity != ERarity.Demonic)
                    {
                        PassiveUpgradeChoice upgrade = new PassiveUpgradeChoice(passive);
                        upgradeChoices.Add(upgrade);
                        _couldBeFinal &= passive.Rarity == ERarity.Legendary;
                    }
                }
            }

            if (activeCount > 0)
            {
                foreach (PlayerActive weapon in _playerSkills.ActiveWeapons)
                {
                    if (weapon != null && weapon.Sin == CurrentSin && weapon.Rarity != ERarity.Demonic)
                    {
                        WeaponUpgradeChoice upgrade = new WeaponUpgradeChoice(weapon);
                        upgradeChoices.Add(upgrade);
                        _couldBeFinal &= weapon.Rarity == ERarity.Legendary;
                    }
                }
            }

            _couldBeFinal &= upgradeChoices.Count == 1;

            // Candidates equal to an earlier choice are removed so a reroll offers different
            // options.
            foreach (LevelChoice choice in tempLevels)
            {
                if (upgradeChoices.Contains(choice))
                {
                    upgradeChoices.Remove(choice);
                }
            }

            // For an even level with luck 100 the chance is 1 × 0.33 = 0.33, and for an odd level
            // it is 0.66. Luck 200 adds 100 × 0.01 × 0.05 = 0.05.
            float chance = (CurrentLevel % 2 + 1) * UPGRADE_BASE_CHANCE + (_luck - PERCENT_100) * PERCENT_CONVERSION * UPGRADE_LUCK_MODIFIER;

            for (int i = 0; i < MAX_LEVEL_CHOICES && upgradeChoices.Count > 0; i++)
            {
                float randomChance = UnityEngine.Random.Range(0, 1f);

                if (randomChance < chance)
                {
                    LevelChoice selectedUpgrade = upgradeChoices[UnityEngine.Random.Range(0, upgradeChoices.Count)];
                    upgradeChoices.Remove(selectedUpgrade);
                    finalChoices.Add(selectedUpgrade);
                }
                else
                {
                    // A failed roll still uses one of the three attempts.
                    continue;
                }
            }

            // New weapons are offered while fewer than 12 are equipped. Each gets a rolled rarity
            // raised to its minimum by enum order. Rarity is rolled before the Ability check, so a
            // skipped entry still uses a roll.
            if (activeCount < 12)
            {
                foreach (WeaponSO newWeapon in sin.Weapons)
                {
                    ERarity rarity = GetRarity();

                    // With no weapon equipped, Ability-tagged weapons are skipped.
                    if (activeCount == 0 && newWeapon.heroWeapon.WeaponTags.HasFlag(EPlayerWeaponTags.Ability))
                    {
                        continue;
                    }

                    if (newWeapon.MinimalRarity != ERarity.Common && rarity < newWeapon.MinimalRarity)
                    {
                        rarity = newWeapon.MinimalRarity;
                    }

                    NewWeaponChoice newWeaponChoice = new NewWeaponChoice(newWeapon, rarity);
                    newChoices.Add(newWeaponChoice);
                    _couldBeFinal = false;
                }
            }

            // New passives are offered only once a weapon is equipped and while fewer than 7
            // passives are held.
            if (passiveCount < 7 && activeCount > 0)
            {
                foreach (PassiveSco newPassive in sin.Passives)
                {
                    ERarity rarity = GetRarity();

                    if (newPassive.MinimalRarity != ERarity.Common && rarity < newPassive.MinimalRarity)
                    {
                        rarity = newPassive.MinimalRarity;
                    }

                    NewPassiveChoice newPassiveChoice = new NewPassiveChoice(newPassive, rarity);
                    newChoices.Add(newPassiveChoice);
                    _couldBeFinal = false;
                }
            }

            foreach (LevelChoice oldChoice in tempLevels)
            {
                if (newChoices.Contains(oldChoice))
                {
                    newChoices.Remove(oldChoice);
                }
            }
        }
        else
        {
            // With no sin, CurrentSin becomes Invalid, so SelectChoice skips all sin bookkeeping
            // for these two stat choices.
            CurrentSin = ESin.Invalid;
            finalChoices.Add(new CharacterStatUpgradeLevelChoice(ELastUpgrades.Heal, _healAmount));
            finalChoices.Add(new CharacterStatUpgradeLevelChoice(ELastUpgrades.Currency, _currencyAmount));
        }

        // Remaining slots are filled up to three: new choices first, then leftover upgrades, then
        // earlier choices. Example: one upgrade won its roll and four new candidates exist, so two
        // new ones are added.
        for (var i = finalChoices.Count; i < MAX_LEVEL_CHOICES && newChoices.Count > 0; i++)
        {
            LevelChoice selectedNew = newChoices[UnityEngine.Random.Range(0, newChoices.Count)];
            newChoices.Remove(selectedNew);
            finalChoices.Add(selectedNew);
        }

        if (finalChoices.Count < MAX_LEVEL_CHOICES && upgradeChoices.Count > 0)
        {
            for (var i = finalChoices.Count; i < MAX_LEVEL_CHOICES && upgradeChoices.Count > 0; i++)
            {
                LevelChoice selectedUpgrade = upgradeChoices[UnityEngine.Random.Range(0, upgradeChoices.Count)];
                upgradeChoices.Remove(selectedUpgrade);
                finalChoices.Add(selectedUpgrade);
            }
        }

        if (tempLevels.Count > 0 && finalChoices.Count < MAX_LEVEL_CHOICES)
        {
            for (var i = finalChoices.Count; i < MAX_LEVEL_CHOICES && tempLevels.Count > 0; i++)
            {
                LevelChoice selectedTemp = tempLevels[UnityEngine.Random.Range(0, tempLevels.Count)];
                tempLevels.Remove(selectedTemp);
                finalChoices.Add(selectedTemp);
            }
        }

        // With nothing to offer for this sin, it is marked completed (or the devil complete) and a
        // fresh sin is chosen recursively. The earlier choices are not carried into the recursion.
        if (finalChoices.Count == 0 && CurrentSin != ESin.Invalid)
        {
            if (CurrentSin != ESin.Devil)
            {
                _sinsInProgress.Remove(CurrentSin);
                _completedSins.Add(CurrentSin);
            }
            else
            {
                _isDevilComplete = true;
            }

            finalChoices = GetChoices(SelectSin());
        }

        return finalChoices;
    }

    /// <summary>
    /// Method for getting active/passive upgrade choices only
    /// </summary>
    /// <param name="amount">Amount of choices to gather</param>
    /// <returns>Upgrade level choices</returns>
    public List<LevelChoice> GetUpgrades(int amount)
    {
        // Draws up to amount random upgrades across every sin, with Demonic items excluded and no
        // rarity roll. CurrentSin and _couldBeFinal are left untouched.
        List<LevelChoice> upgradeChoices = new List<LevelChoice>();
        List<LevelChoice> finalChoices = new List<LevelChoice>();

        int passiveCount = _playerSkills.PassiveCount;

        int activeCount = _playerSkills.ActiveWeapons.Where(delegate (PlayerActive weapon)
        {
            return weapon != null;
        }).Count();

        if (passiveCount > 0)
        {
            foreach (PlayerPassive passive in _playerSkills.Passives)
            {
                if (passive != null && passive.Rarity != ERarity.Demonic)
                {
                    PassiveUpgradeChoice upgrade = new PassiveUpgradeChoice(passive);
                    upgradeChoices.Add(upgrade);
                }
            }
        }

        if (activeCount > 0)
        {
            foreach (PlayerActive weapon in _playerSkills.ActiveWeapons)
            {
                if (weapon != null && weapon.Rarity != ERarity.Demonic)
                {
                    WeaponUpgradeChoice upgrade = new WeaponUpgradeChoice(weapon);
                    upgradeChoices.Add(upgrade);
                }
            }
        }

        if (finalChoices.Count < amount && upgradeChoices.Count > 0)
        {
            for (var i = finalChoices.Count; i < amount && upgradeChoices.Count > 0; i++)
            {
                LevelChoice selectedUpgrade = upgradeChoices[UnityEngine.Random.Range(0, upgradeChoices.Count)];
                upgradeChoices.Remove(selectedUpgrade);
                finalChoices.Add(selectedUpgrade);
            }
        }

        return finalChoices;
    }

    /// <summary>
    /// Method for getting rarity
    /// </summary>
    /// <returns>ERarity</returns>
    private ERarity GetRarity()
    {
        // Luck shifts every threshold: luck 150 gives an offset of 50 × 0.01 × 0.01 = 0.005. For a
        // rarity whose enum value is 3, diff is 5, adding 0.025, so lower enum values gain more
        // from luck.
        float random = UnityEngine.Random.Range(0, 1f);
        float rarityOffset = (_luck - PERCENT_100) * PERCENT_CONVERSION * RARITY_LUCK_MODIFIER;
        int diff;

        int maxRarity = 8;

        // The first entry in enumeration order whose threshold the roll meets wins, so entry order
        // sets precedence. With RarityUpgradeModifier at 0, only the luck offset remains.
        foreach (KeyValuePair<ERarity, float> pair in _rarityChances)
        {
            diff = maxRarity - (int)pair.Key;

            if (random <= pair.Value * RarityUpgradeModifier + rarityOffset * diff)
            {
                return pair.Key;
            }
        }

        // Reached when no entry's threshold is met.
        return ERarity.Common;
    }

    /// <summary>
    /// Method for getting choices based on the saved sin
    /// </summary>
    /// <param name="reuseSin">Gives if current sin should be reused</param>
    /// <param name="previousChoices">Previous level choices</param>
    /// <returns>List of level choices</returns>
    public List<LevelChoice> GetChoices(bool reuseSin = true, List<LevelChoice> previousChoices = null)
    {
        // Without reuse, a new sin is selected and earlier choices are dropped. With reuse,
        // choices are rebuilt for CurrentSin excluding the earlier ones; CurrentSin must still be
        // set, because SelectChoice resets it to Invalid.
        if (!reuseSin)
        {
            return GetChoices(SelectSin());
        }

        return GetChoices(GameDataTouchpoint.Instance.GetSCOForSin(CurrentSin), previousChoices);
    }

    /// <summary>
    /// Method for selecting level choice
    /// </summary>
    /// <param name="choice">Selected choice</param>
    public void SelectChoice(LevelChoice choice)
    {
        // Dispatches on the runtime type of the choice. Currency goes through ChangeCurrency, so
        // the currency bonus and int truncation apply.
        if (choice is CharacterStatUpgradeLevelChoice stat)
        {
            switch (stat.LastUpgrade)
            {
                case ELastUpgrades.Heal:
                    Hero.Instance.HeroHealth.DoHeal(stat.Amount);
                    break;
                case ELastUpgrades.Currency:
                    ChangeCurrency((int)stat.Amount);
                    break;
                default:
                    break;
            }
        }
        else if (choice is NewWeaponChoice newWeapon)
        {
            _playerSkills.AddWeapon(newWeapon.Weapon, true, newWeapon.Index, newWeapon.Rarity, CurrentSin);
            // Removing the weapon from the sin's pool keeps it from being offered again.
            GameDataTouchpoint.Instance.GetSCOForSin(CurrentSin).Weapons.Remove(newWeapon.Weapon);
        }
        else if (choice is WeaponUpgradeChoice upgradeWeapon)
        {
            // An upgrade raises rarity by one enum step, inside the skills' pre- and post-change
            // notifications.
            _playerSkills.OnPreWeaponsChanged();
            upgradeWeapon.Weapon.ChangeRarity(upgradeWeapon.Weapon.Rarity + 1);
            _playerSkills.OnPostWeaponsChanged();
        }
        else if (choice is NewPassiveChoice newPassive)
        {
            _playerSkills.AddPassive(newPassive.Passive, newPassive.Rarity, CurrentSin);
            // As with weapons, the chosen passive leaves the sin's pool.
            GameDataTouchpoint.Instance.GetSCOForSin(CurrentSin).Passives.Remove(newPassive.Passive);
        }
        else if (choice is PassiveUpgradeChoice upgradePassive)
        {
            _playerSkills.OnPrePassiveChanged();
            upgradePassive.Passive.ChangeRarity(upgradePassive.Passive.Rarity + 1);
            _playerSkills.OnPostPassiveChanged();
        }

        // A new normal sin enters the in-progress list on its first selection; the devil and
        // Invalid never do.
        if (_isNew && CurrentSin != ESin.Devil && CurrentSin != ESin.Invalid && !_sinsInProgress.Contains(CurrentSin))
        {
            _sinsInProgress.Add(CurrentSin);
        }

        // When the only upgrade was a Legendary one with nothing new offered, picking it completes
        // the sin.
        if (_couldBeFinal && CurrentSin != ESin.Invalid)
        {
            if (CurrentSin != ESin.Devil)
            {
                _sinsInProgress.Remove(CurrentSin);
                _completedSins.Add(CurrentSin);
            }
            else
            {
                _isDevilComplete = true;
            }
        }

        // Per-level state is reset, so CurrentSin is Invalid until the next GetChoices.
        _isNew = false;
        CurrentSin = ESin.Invalid;
        _couldBeFinal = false;
    }

    #endregion
}
