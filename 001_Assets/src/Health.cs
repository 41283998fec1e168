/*
 * Tracks a character's hit points against its linked CharacterStats and runs the reactions to
 * damage, healing and death: events, FMOD one-shot sounds, pooled VFX, a sprite material flash and
 * an optional pooled health bar. Direct damage flows TakeDamage → DoDamage (immunity gate) →
 * DoTrueDamage, which subtracts health, updates the bar, fires OnDamaged and calls Death once
 * health reaches zero. Status effects live in one list that ApplyStatus keeps to one entry per
 * EStatusType. OnBeat, subscribed to PaceController's beat, applies each status's per-beat damage
 * and ticks it down. Max health, armor and damage reduction are cached in Awake and refreshed
 * through the stats' OnStatChanged event, so Awake must run before Start's Initialize fills
 * CurrentHealth.
 */
using DG.Tweening;
using FMODUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Health : MonoBehaviour, IDamageable, ISubjectToStatusEffects
{
    #region Events
    
    /// <summary>
    /// Raised by DoTrueDamage after health is reduced, with the unclamped amount, whether it was a
    /// crit, the causing status (None for direct hits) and the damaging object, which may be null.
    /// </summary>
    public delegate void OnDamagedAmountEvent(
        float amount, bool crit, EStatusType status, GameObject origin);
    public OnDamagedAmountEvent OnDamaged;
    
    public delegate void OnDamagedEvent();
    public OnDamagedEvent OnEvade;
    
    public delegate void OnDeathEvent(GameObject origin);
    /// <summary>
    /// Invoked at the start of Death with the last damage origin, or null when none was passed;
    /// status effects such as InfectedStatus and MidasTouchStatus subscribe here to react to the
    /// kill.
    /// </summary>
    public OnDeathEvent OnDeath;
    
    /// <summary>
    /// OnHealed reports the health DoHeal actually restored, while OnHealthPickedUp reports the
    /// pickup amount after the bonus modifier and before clamping.
    /// </summary>
    public delegate void OnHealedEvent(float amount);
    public OnHealedEvent OnHealed;
    public OnHealedEvent OnHealthPickedUp;

    #endregion

    [Header("Health values")]

    [SerializeField]
    protected CharacterStats _linkedStats;

    /// <summary>
    /// Offset and scale handed to hurt, heal and death VFX; Death also multiplies both by
    /// _linkedParent's local scale.
    /// </summary>
    [SerializeField]
    protected Vector2 _spawnOffset = Vector2.zero;

    [SerializeField]
    protected Vector3 _spawnScale = Vector3.one;
    #region Audio

    [Header("Audio values")]

    [SerializeField]
    protected EventReference _hurtSound;

    [SerializeField]
    protected EventReference _deathSound;

    [SerializeField]
    protected EventReference _healedSound;

    #region VFX

    [Header("VFX values")]

    [SerializeField]
    protected Transform _linkedParent;

    /// <summary>
    /// When set, hurt and death VFX are rotated so their up axis points from the Hero toward this
    /// object.
    /// </summary>
    [SerializeField]
    protected bool _rotateVFXAwayFromPlayer;

    [Space]
    [SerializeField]
    protected PoolableObjectReference _hurtVisual;

    [SerializeField]
    protected PoolableObjectReference _deathVisual;

    [SerializeField]
    protected PoolableObjectReference _healedVisual;
    #endregion
    #endregion

    #region Health bar

    [Space]
    [Header("Health bar")]

    public bool ShowHealthBar;

    [SerializeField]
    protected PoolableObjectReference _healthBar;

    [SerializeField]
    protected Transform _healthBarParent;

    /// <summary>
    /// Bar acquired from the pool in PreStartGame; it stays null until the ClaimHealthBar callback
    /// runs, so every use is null-checked.
    /// </summary>
    protected EnemyHealthBar _claimedHealthBar;

    #endregion

    #region TakeDamage effect
    [Header("TakeDamage effect")]

    [SerializeField]
    protected bool _cleanseStatusOnDeath;

    [SerializeField]
    protected Color _damagedColor;

    /// <summary>
    /// Renderers whose materials receive the hurt flash; Awake collects their materials into
    /// _materials.
    /// </summary>
    [SerializeField]
    protected List<SpriteRenderer> _renderers;

    [SerializeField]
    protected float _hurtIntensity = 1.0f;

    [SerializeField]
    protected float _hurtDuration = 0.25f;

    /// <summary>
    /// Flash coroutine hosted by CoroutinesForNonBehaviours rather than this component; while it is
    /// non-null, further hits do not start another flash.
    /// </summary>
    protected Coroutine _hurtRoutine;

    protected List<Material> _materials = new List<Material>();

    protected const int PERCENT_100 = 100;
    protected const float ONE_PERCENT_CONVERTER = 0.01f;
    protected const string HURT_COLOR_PARAMETER = "_FlashColor";
    protected const string HURT_INTENSITY_PARAMTER = "_FlashIntensity";

    #endregion

    protected DamageableType _type;
    #region Actual stats

    public CharacterStats LinkedStats => _linkedStats;

    [HideInInspector]
    public float MaxHealth { get; set; }

    public float CurrentHealth { get; protected set; }

    /// <summary>
    /// Read only in DoDamage: when true, damage routed through DoDamage is ignored, while calls
    /// straight to DoTrueDamage still apply.
    /// </summary>
    public bool IsImmune = false;

    /// <summary>
    /// Fraction added on top of each health pickup; the default 1 doubles pickups (see
    /// HealthPickedUp).
    /// </summary>
    public float HealthPickupBonusModifier { get; set; } = 1.0f;

    protected float _armor;
    protected float _damageReduction;

    #endregion
    #region Main functions

    public DamageableType Type => _type;

    //if the object has parameters that need reseting after each run - use start
    protected virtual void Awake()
    {
        // Cached from buffed stats and kept current by OnStatChanged; CurrentHealth is not set
        // here and stays 0 until Initialize.
        MaxHealth = _linkedStats.GetBuffedStat(ECharacterStatType.MaxHealth).GetAmount();
        _armor = _linkedStats.GetBuffedStat(ECharacterStatType.Armor).GetAmount();
        _damageReduction = _linkedStats.GetBuffedStat(ECharacterStatType.DamageReduction).GetAmount();

        _linkedStats.OnStatChanged += OnStatChanged;

        _materials = new List<Material>();
        // Reading renderer.material gives each renderer its own material instance, so the flash
        // tints this character only and not others sharing the asset.
        foreach (var renderer in _renderers)
        {
            _materials.Add(renderer.material);
        }
    }

    protected virtual void OnDestroy()
    {
        // Undoes the subscriptions made in Awake, Start and Initialize; the singleton checks skip
        // those whose owner no longer exists.
        _linkedStats.OnStatChanged -= OnStatChanged;

        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(OnBeat);
        }

        // The flash runs on another object, so it would keep writing to these materials after this
        // one is destroyed unless stopped here.
        if (_hurtRoutine != null && CoroutinesForNonBehaviours.Instance != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_hurtRoutine);
            _hurtRoutine = null;
        }

        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame -= PreStartGame;
        }
    }

    protected virtual void Start()
    {
        // Initialize fills CurrentHealth from the MaxHealth cached in Awake.
        Initialize();

        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.AddListener(OnBeat);
        }
    }

    #region Hurt

    /// <summary>
    /// Sets the flash colour, then fades intensity linearly from _hurtIntensity to 0 over
    /// _hurtDuration seconds of scaled time; with intensity 1 and duration 0.25, after 0.1 s the
    /// shader gets 1 - 0.1/0.25 = 0.6.
    /// </summary>
    protected IEnumerator DamageFlash()
    {
        SetFlashColor(_damagedColor);

        float elapsedTime = 0;

        if (_hurtDuration == 0)
        {
            yield break;
        }

        while (elapsedTime < _hurtDuration)
        {
            elapsedTime += Time.deltaTime;
            SetFlashIntensity(Mathf.Lerp(_hurtIntensity, 0, elapsedTime / _hurtDuration));
            yield return null;
        }

        // Clearing the handle lets the next hit in DoTrueDamage start a fresh flash.
        SetFlashIntensity(0);
        _hurtRoutine = null;
    }

    /// <summary>
    /// Clamps into 0..MaxHealth without firing events, updating the health bar or calling Death,
    /// even when the result is 0.
    /// </summary>
    public void ChangeHealthEventLess(float currentHealth)
    {
        CurrentHealth = Mathf.Clamp(currentHealth, 0, MaxHealth);
    }

    protected void SetFlashColor(Color color)
    {
        foreach (Material material in _materials)
        {
            material.SetColor(HURT_COLOR_PARAMETER, color);
        }
    }

    protected void SetFlashIntensity(float intensity)
    {
        foreach (Material material in _materials)
        {
            material.SetFloat(HURT_INTENSITY_PARAMTER, intensity);
        }
    }

    #endregion

    /// <summary>
    /// Sets bar visibility at runtime, then re-runs the full initialization, which refills health.
    /// </summary>
    public virtual void Initialize(bool showHealthBar)
    {
        ShowHealthBar = showHealthBar;
        Initialize();
    }

    protected virtual void Initialize()
    {
        CurrentHealth = MaxHealth;

        // During pre-game the health bar is acquired only when OnPreStartGame fires, otherwise at
        // once; GameDataTouchpoint.Instance must exist here because it is not null-checked.
        if (GameDataTouchpoint.Instance.IsPreGame)
        {
            GameDataTouchpoint.Instance.OnPreStartGame += PreStartGame;
        }
        else
        {
            PreStartGame();
        }
    }

    private void PreStartGame()
    {
        // The _claimedHealthBar check keeps repeated Initialize calls from acquiring a second bar;
        // the pool hands the bar over through the ClaimHealthBar callback rather than returning
        // it.
        if (null != _healthBar && _claimedHealthBar == null)
        {
            PooledObjects.Instance.AcquireObject(_healthBar,
            new BreakableContext(gameObject, _healthBarParent), ClaimHealthBar);
        }
    }

    /// <summary>
    /// Syncs the new bar with current values and keeps it hidden; DoTrueDamage reveals it on the
    /// first hit when ShowHealthBar is set.
    /// </summary>
    protected virtual void ClaimHealthBar(ManuallyInitialized manuallyInitialized)
    {
        _claimedHealthBar = manuallyInitialized.GetComponent<EnemyHealthBar>();
        _claimedHealthBar.UpdateHealthBar(MaxHealth, CurrentHealth);
        _claimedHealthBar.ShowHealthBar(false);
    }

    public virtual void DisableHealthbar()
    {
        if (_claimedHealthBar != null)
        {
            _claimedHealthBar.ShowHealthBar(false);
        }
    }

    #endregion

    #region StatusEffects

    /// <summary>
    /// Active status effects; since ApplyStatus keeps at most one per EStatusType, lookups stop at
    /// the first match.
    /// </summary>
    protected List<StatusEffect> _statuses = new();

    #region Status

    public bool AffectedByStatus(EStatusType status)
    {
        foreach (StatusEffect effect in _statuses)
        {
            if (effect.StatusType == status)
            {
                return true;
            }
        }

        return false;
    }

    public void CleanseStatuses()
    {
        // Walks backwards so RemoveAt never shifts entries not yet visited; each effect is
        // deactivated before it leaves the list.
        for (int i = _statuses.Count - 1; i >= 0; i--)
        {
            _statuses[i].DeactivateEffect(this);
            _statuses.RemoveAt(i);
        }
        _statuses.Clear();
    }

    public void CleanseStatus(EStatusType status)
    {
        // Here the effect leaves the list before DeactivateEffect runs, so anything the
        // deactivation triggers already sees it gone.
        for (int i = _statuses.Count - 1; i >= 0; i--)
        {
            if (_statuses[i].StatusType == status)
            {
                StatusEffect statusToRemove = _statuses[i];
                _statuses.RemoveAt(i);
                statusToRemove.DeactivateEffect(this);
            }
        }
    }

    /// <summary>
    /// A new status reads its resistance stat (0 when the type has none) and is activated after
    /// being added. An existing one is never duplicated: stacking effects gain stacks, and any
    /// effect's remaining duration is raised to the full duration but never shortened, so 2
    /// remaining with a full 5 becomes 5, while 6 stays 6. The default of 0 stacks only refreshes
    /// duration.
    /// </summary>
    public void ApplyStatus(EStatusType status, int stacks = 0)
    {
        int index = _statuses.FindIndex(x => x.StatusType == status);

        if (index < 0)
        {
            float statusResist = 0.0f;
            ECharacterStatType stat = GetStatForStatusResist(status);
            if (stat != ECharacterStatType.Invalid)
            {
                statusResist = _linkedStats.GetBuffedStat(stat).GetAmount();
            }

            StatusEffect effect = StatusCollection.Instance.CreateStatusEffect(status, stacks, statusResist);

            _statuses.Add(effect);
            effect.ActivateEffect(this);
        }
        else
        {
            if (_statuses[index] is StackingStatusEffect Stacking)
            {
                Stacking.SetStackAmount(Stacking.GetStackAmount() + stacks);

                if (_statuses[index].StatusRemainingDuration
                    < StatusCollection.Instance.GetStatusDuration(status))
                {
                    _statuses[index].StatusRemainingDuration
                        = StatusCollection.Instance.GetStatusDuration(status);
                }
            }
            else
            {
                {
                    if (_statuses[index].StatusRemainingDuration
                        < StatusCollection.Instance.GetStatusDuration(status))
                    {
                        _statuses[index].StatusRemainingDuration
                            = StatusCollection.Instance.GetStatusDuration(status);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only Poison, Slow and Vulnerable map to a resistance stat; every other type yields Invalid,
    /// which ApplyStatus treats as zero resistance.
    /// </summary>
    public static ECharacterStatType GetStatForStatusResist(EStatusType stat)
    {
        return stat switch
        {
            EStatusType.Poison => ECharacterStatType.PoisonResistance,
            EStatusType.Slow => ECharacterStatType.SlowResistance,
            EStatusType.Vulnerable => ECharacterStatType.VulnerableResistance,
            EStatusType.None or EStatusType.MidasTouch or EStatusType.Infected or EStatusType.Frozen or EStatusType.Dodge or EStatusType.Devilrus or EStatusType.MAX => ECharacterStatType.Invalid,
            _ => ECharacterStatType.Invalid,
        };
    }

    public StatusEffect GetStatus(EStatusType status)
    {
        foreach (StatusEffect effect in _statuses)
        {
            if (effect.StatusType == status)
            {
                return effect;
            }
        }

        return null;
    }

    #endregion

    #endregion

    #region Effects

    #region Beat based

    /// <summary>
    /// On each beat, each status deals its per-beat damage, applies its tick effect, then advances
    /// one beat and is removed once Tick reports it finished.
    /// </summary>
    protected void OnBeat()
    {
        RunStatTracker runStats = null;
        if (GameDataTouchpoint.Instance != null && GameDataTouchpoint.Instance.RunStats != null)
        {
            runStats = GameDataTouchpoint.Instance.RunStats;
        }

        // Iterates backwards so removals keep lower indices valid; the enabled and count checks
        // repeat after damage because DoDotDamage can kill, and Death or OnDeath handlers may
        // clear the list or disable this component mid-loop.
        for (int statusIndex = _statuses.Count - 1; 0 <= statusIndex; statusIndex--)
        {
            if (enabled == false || _statuses.Count <= statusIndex)
            {
                return;
            }

            if (_statuses[statusIndex].DamageToApply(this) != 0)
            {
                // The run-stat key is read before damage in case the damage removes the status.
                // Only damage actually taken adds to that key's running total, so a stored 12 plus
                // 5 this beat saves 17.
                string damageDealtKey = _statuses[statusIndex].DamageDealtKey();
                var damageTaken = DoDotDamage(_statuses[statusIndex].DamageToApply(this), false, _statuses[statusIndex].StatusType);

                if (damageTaken > 0.0f && runStats != null)
                {
                    if (runStats.TryGetFloat(damageDealtKey, out var floatValue))
                    {
                        damageTaken += floatValue;
                    }
                    runStats.SetFloat(damageDealtKey, damageTaken);
                }
            }

            if (enabled == false || _statuses.Count <= statusIndex)
            {
                return;
            }

            _statuses[statusIndex].ActivateTickEffect(this);

            if (_statuses[statusIndex].Tick(new BeatSecondVariable(1.0f, true)))
            {
                _statuses[statusIndex].DeactivateEffect(this);
                _statuses.RemoveAt(statusIndex);
            }
        }
    }

    /// <summary>
    /// Hook for status damage; by default it goes through DoDamage, so immunity blocks it too.
    /// </summary>
    public virtual float DoDotDamage(float value, bool isCrit, EStatusType status)
    {
        return DoDamage(value, isCrit, status);
    }

    protected virtual void OnStatChanged(ECharacterStatType type)
    {
        if (type == ECharacterStatType.MaxHealth)
        {
            var newMaxHealth = _linkedStats.GetBuffedStat(ECharacterStatType.MaxHealth).GetAmount();

            var differenceBetweenCurrentAndNew = newMaxHealth - MaxHealth;

            MaxHealth = newMaxHealth;

            //we have to give back the difference between previous max value and the CURRENT value
            //just adding the extra percentage leads to some munchkin potentially gaining many health for health regain priezes
            if (differenceBetweenCurrentAndNew > 0.0f)
            {
                // With max health going from 100 to 120 and 50 current, health becomes 70; a drop
                // from 100 to 80 with 90 current only clamps to 80.
                CurrentHealth += differenceBetweenCurrentAndNew;
            }

            // Death runs only when this change itself takes a living character to 0, such as max
            // health buffed down to 0.
            var wasAlive = CurrentHealth > 0.0f;

            CurrentHealth = Mathf.Clamp(CurrentHealth, 0, MaxHealth);

            if (wasAlive && CurrentHealth <= 0.0f)
            {
                Death();
            }

            if (ShowHealthBar && _claimedHealthBar != null)
            {
                _claimedHealthBar.UpdateHealthBar(MaxHealth, CurrentHealth);
            }
        }

        // Armor and damage reduction are only refreshed in their cache here.
        if (type == ECharacterStatType.Armor)
        {
            _armor = _linkedStats.GetBuffedStat(type).GetAmount();
        }

        if (type == ECharacterStatType.DamageReduction)
        {
            _damageReduction = _linkedStats.GetBuffedStat(type).GetAmount();
        }
    }

    #endregion
    #region TakeDamage

    /// <summary>
    /// Ignores hits on a target already at or below 0 and non-positive amounts, which also keeps
    /// Death from running twice through this path. Health is not clamped and the full value is
    /// returned even on overkill: 10 health hit for 25 ends at -15, returns 25 and calls Death.
    /// </summary>
    protected virtual float DoTrueDamage(float value, bool isCrit = false, EStatusType sourceType = EStatusType.None, GameObject origin = null)
    {
        if (CurrentHealth <= 0.0f || value <= 0.0f)
        {
            return 0.0f;
        }

        // On the first hit the bar is shown when its visibility differs from ShowHealthBar and the
        // object is active.
        if (_claimedHealthBar != null && ShowHealthBar != _claimedHealthBar.IsHealthBarVisible() && gameObject.activeInHierarchy)
        {
            _claimedHealthBar.ShowHealthBar(ShowHealthBar);
        }

        CurrentHealth -= value;

        if (ShowHealthBar && _claimedHealthBar != null)
        {
            _claimedHealthBar.UpdateHealthBar(MaxHealth, CurrentHealth);
        }

        if (_hurtRoutine == null)
        {
            _hurtRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(DamageFlash());
        }

        OnDamaged?.Invoke(value, isCrit, sourceType, origin);

        if (!_hurtSound.IsNull)
        {
            FMODUnity.RuntimeManager.PlayOneShot(_hurtSound, transform.position);
        }

        if (null != _hurtVisual)
        {
            var rotation = transform.rotation;
            if (_rotateVFXAwayFromPlayer && Hero.Instance != null)
            {
                rotation = Quaternion.LookRotation(Vector3.forward,
                                (transform.position - Hero.Instance.transform.position));
            }

            PooledObjects.Instance.AcquireObject(_hurtVisual,
            new VFXContext(gameObject, _spawnOffset, rotation, _spawnScale, _linkedParent), VFXSpawned);
        }

        if (CurrentHealth <= 0.0f)
        {
            Death(origin);
        }

        return value;
    }

    protected virtual float DoDamage(float value, bool isCrit = false, EStatusType sourceType = EStatusType.None, GameObject origin = null)
    {
        // Immune targets take nothing and no event, flash, sound or VFX fires.
        if (IsImmune)
        {
            return 0.0f;
        }

        return DoTrueDamage(value, isCrit, sourceType, origin);
    }

    /// <summary>
    /// Looping effects are told to SoftDestroy as soon as they spawn; non-looping ones are left to
    /// end on their own.
    /// </summary>
    protected virtual void VFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        if (manuallyInitialized.TryGetComponent(out VFXObject vfxObject)
            && vfxObject.Loops)
        {
            vfxObject.SoftDestroy();
        }
    }

    protected virtual void Death(GameObject lastDamageOrigin = null)
    {
        // Stops any flash and zeroes its intensity so the body is not left tinted. OnDeath then
        // fires before the optional cleanse at the end, so death listeners on statuses still run.
        if (_hurtRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_hurtRoutine);
            _hurtRoutine = null;
            SetFlashIntensity(0);
        }

        OnDeath?.Invoke(lastDamageOrigin);

        if (!_deathSound.IsNull)
        {
            FMODUnity.RuntimeManager.PlayOneShot(_deathSound, transform.position);
        }

        if (null != _deathVisual)
        {
            var rotation = transform.rotation;
            if (_rotateVFXAwayFromPlayer && Hero.Instance != null)
            {
                rotation = Quaternion.LookRotation(Vector3.forward,
                                (transform.position - Hero.Instance.transform.position));
            }

            // Death VFX get no parent: offset and scale are multiplied by _linkedParent's local
            // scale and z is parent z + 1, so a parent at (2,3,0) scaled (2,2,1) with offset
            // (0.5,1) gives (3,5,1). _linkedParent must be set whenever _deathVisual is.
            Vector3 unifiedPosition =
                _linkedParent.position +
                new Vector3(_spawnOffset.x * _linkedParent.localScale.x,
                            _spawnOffset.y * _linkedParent.localScale.y,
                            1f);

            Vector3 unifiedSpawnScale =
                new Vector3(_spawnScale.x * _linkedParent.localScale.x,
                            _spawnScale.y * _linkedParent.localScale.y,
                            _spawnScale.z * _linkedParent.localScale.z);

            PooledObjects.Instance.AcquireObject(_deathVisual,
                new VFXContext(gameObject,
                               unifiedPosition,
                               rotation,
                               unifiedSpawnScale),
                VFXSpawned);
        }

        if (_cleanseStatusOnDeath == true)
        {
            CleanseStatuses();
        }
    }

    #endregion

    #region Healing

    public virtual void HealthPickedUp(float amount)
    {
        // The bonus is added on top of the base amount: 10 heals 20 with the default modifier 1,
        // and 15 with 0.5.
        amount += amount * HealthPickupBonusModifier;

        OnHealthPickedUp?.Invoke(amount);
        DoHeal(amount);
    }

    public void DoHeal(float value)
    {
        // overheal holds MaxHealth - CurrentHealth before healing, and OnHealed reports the
        // smaller of it and value, so healing 25 at 90/100 reports 10. Sound, VFX and bar update
        // run even when nothing was restored.
        var overheal = MaxHealth - CurrentHealth;

        CurrentHealth += value;
        CurrentHealth = Mathf.Clamp(CurrentHealth, 0, MaxHealth);

        if (overheal < value)
        {
            OnHealed?.Invoke(overheal);
        }
        else
        {
            OnHealed?.Invoke(value);
        }

        if (!_healedSound.IsNull)
        {
            FMODUnity.RuntimeManager.PlayOneShot(_healedSound, transform.position);
        }

        if (null != _healedVisual)
        {
            PooledObjects.Instance.AcquireObject(_healedVisual,
            new VFXContext(gameObject, _spawnOffset, transform.rotation, _spawnScale, _linkedParent), VFXSpawned);
        }

        if (ShowHealthBar && _claimedHealthBar != null)
        {
            _claimedHealthBar.UpdateHealthBar(MaxHealth, CurrentHealth);
        }
    }

    public virtual void FullHeal()
    {
        // Heals exactly the missing amount; at full health it still plays the heal sound and VFX
        // for 0.
        DoHeal(MaxHealth - CurrentHealth);
    }
    #endregion

    #region Taking Damage
    public virtual float TakeDamage(DamageData damage)
    {
        // CritChance is a percentage: a roll in 0..100 below it crits and multiplies
        // PhysicalDamage by CritDamage, so 25 crits about a quarter of hits. A chance of 0 or less
        // skips the roll.
        if (damage.CritChance > 0.0f && UnityEngine.Random.Range(0.0f, 100.0f) < damage.CritChance)
        {
            return DoDamage(damage.PhysicalDamage * damage.CritDamage, true, origin: damage.Origin);
        }
        else
        {
            return DoDamage(damage.PhysicalDamage, false, origin: damage.Origin);
        }
    }

    public virtual void Kill(GameObject origin)
    {
        // Runs the death sequence directly, bypassing immunity and leaving CurrentHealth
        // unchanged.
        Death(origin);
    }

    #endregion

    #endregion
}

/// <summary>
/// Plain data holder for a slow: its duration, effectiveness and the object that caused it.
/// </summary>
public class SlowEffect
{
    public SlowEffect(float slowDuration, float slowEffectiveness, GameObject origin)
    {
        SlowDuration = slowDuration;
        SlowEffectiveness = slowEffectiveness;
        Origin = origin;
    }

    public float SlowDuration;

    public float SlowEffectiveness;

    public GameObject Origin;
}
