/*
 * Runs an enemy's life cycle: setup, weapon stat buffs, a timed death sequence and soft
 * destruction. Awake or PrepareForUsage, whichever runs first, caches the components and snapshots
 * every weapon-compatible buffed stat. EarlyInitialize pushes those upgrades onto the weapon
 * stats, and Initialize sets up health and movement and enables the component. On death, a routine
 * run through CoroutinesForNonBehaviours hides the weapon, flashes, drives the body away at
 * boosted speed and fades it out. It then restores everything and calls SoftDestroy on
 * ManuallyInitialized. SoftDestroy undoes an interrupted death, clears the weapon buffs, hides the
 * health bar and raises OnSoftDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Peldedex.Logs;
using UnityEngine;

[RequireComponent(typeof(ManuallyInitialized), typeof(CharacterStats))]
public class Enemy : SerializedMonoBehaviour, IUseManualInitialization
{
    /// <summary>
    /// Sprites faded to zero alpha during the death fade and set back to full alpha afterwards.
    /// </summary>
    [SerializeField]
    protected List<SpriteRenderer> _renderers = new List<SpriteRenderer>();
    /// <summary>
    /// SpeedIntensity applied to movement while dying: above zero the enemy moves away from its
    /// target, zero or below it stands still, and during the fade it eases down to zero.
    /// </summary>
    [SerializeField]
    protected float _deathSpeedModifier = 5f;
    [Tooltip("Time of full Death Speed Modifier, looks good around same time as hurt flash duration")]
    [SerializeField]
    protected BeatSecondVariable _deathDuration = new(0.25f);
    [Tooltip("Time of going from Death Speed Modifier to 0, as well as opacity to 0")]
    [SerializeField]
    protected BeatSecondVariable _fadeDuration = new(0.25f);
    
    [HeaderAttribute("Visual")]
    [SerializeField]
    protected Transform _rotationPivot;

    [HeaderAttribute("Movement")]
    [SerializeField]
    protected EnemyMovement _movement;

    [HeaderAttribute("Death Parameters")]
    [SerializeField]
    protected GameObject _enemyWeapon;

    [HeaderAttribute("Health")]
    [SerializeField]
    protected Health _health;

    /// <summary>
    /// Each entry receives a static buff for every weapon-compatible character stat held in
    /// _statModifications.
    /// </summary>
    [SerializeField]
    protected List<InitialStats> _initialWeaponStats = new List<InitialStats>();

    [SerializeField]
    protected bool _showHealthBar;

    [SerializeField]
    protected bool _isElite;

    public Health Health
    {
        get
        {
            return _health;
        }
    }
    public bool IsElite
    {
        get 
        { 
            return _isElite; 
        }
    }
    public CharacterStats CharacterStats 
    { 
        get
        { 
            return _characterStats; 
        } 
    }

    public EnemyMovement Movement
    {
        get
        {
            return _movement;
        }
    }

    /// <summary>
    /// Raised as the last step of SoftDestroy.
    /// </summary>
    [HideInInspector]
    public event OnSoftDestroyEvent OnSoftDestroy;

    public delegate void OnSoftDestroyEvent();

    protected ManuallyInitialized _manuallyInitialized;

    /// <summary>
    /// True only between ApplyStats and RemoveStats; while false, OnStatsChanged ignores stat
    /// changes.
    /// </summary>
    protected bool _characterStatsAreApplied;
    protected CharacterStats _characterStats;

    /// <summary>
    /// Non-null while a death routine is running; it blocks a second start and lets OnDestroy and
    /// SoftDestroy stop it.
    /// </summary>
    protected Coroutine _deathRoutine;

    /// <summary>
    /// Movement pattern saved at death so it can be restored; Invalid means there is nothing to
    /// restore.
    /// </summary>
    protected EMovementPattern _storedMovementPattern;

    /// <summary>
    /// For each weapon-compatible stat, the upgrade currently pushed onto the weapon stats, kept so
    /// it can be inverted when the stat changes.
    /// </summary>
    private Dictionary<ECharacterStatType, BaseStatUpgrade> _statModifications = new();

    protected Collider2D _collider;

    protected virtual void Awake()
    {
        if (_manuallyInitialized == null)
        {
            _manuallyInitialized = GetComponent<ManuallyInitialized>();
        }
        // Guarded by the null check, so the buff snapshot is built once even when PrepareForUsage
        // also runs; a second InitializeStatBuffs would throw on the duplicate Dictionary.Add.
        if (_characterStats == null)
        {
            _characterStats = GetComponent<CharacterStats>();

            InitializeStatBuffs();
        }

        TryGetComponent(out _collider);

        if (_health == null)
        {
            _health = GetComponentInChildren<Health>();
        }

        _characterStats.OnStatChanged += OnStatsChanged;
        if (_health != null)
        {
            _health.OnDeath += OnDeath;
        }
    }

    protected virtual void OnDestroy()
    {
        if (_deathRoutine != null && CoroutinesForNonBehaviours.Instance != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_deathRoutine);
            _deathRoutine = null;
        }

        _health.OnDeath -= OnDeath;
        _characterStats.OnStatChanged -= OnStatsChanged;
    }    

    /// <summary>
    /// When no Health is found it warns and returns early, so movement is also left uninitialized;
    /// movement only gets the context when it is an EnemyContext.
    /// </summary>
    protected virtual void Initialize_Internal(InitializationContext initContext)
    {
        if(_health == null)
        {
            _health = GetComponentInChildren<Health>();
            if (_health == null)
            {
                this.PostWarning("Health reference missing !");
                return;
            }
        }

        _health.Initialize(_showHealthBar);

        if(_movement == null)
        {
            _movement = GetComponent<EnemyMovement>();
        }
        if(_movement != null)
        {
            if (initContext is EnemyContext context)
            {
                _movement.Initialize(context);
            }
        }
    }

    /// <summary>
    /// Ignores lastOrigin, and a repeated death event while the routine runs starts nothing new.
    /// </summary>
    protected virtual void OnDeath(GameObject lastOrigin)
    {
        if (_deathRoutine == null)
        {
            _deathRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(DeathRoutine());
        }
    }

    protected virtual IEnumerator DeathRoutine()
    {
        if(_enemyWeapon != null)
        {
            _enemyWeapon.SetActive(false);
        }

        if (_health != null && _health is EnemyHealth)
        {
            (_health as EnemyHealth).ForcePlayDamageFlash();
        }

        if(_collider != null)
        {
            _collider.enabled = false;
        }

        // One-frame wait between disabling weapon, collider and flash and changing movement.
        yield return null;

        // Reset first so that, without movement, the later restore step is skipped.
        _storedMovementPattern = EMovementPattern.Invalid;
        if (_movement != null)
        {
            _storedMovementPattern = _movement.MovementPattern;

            _movement.SpeedIntensity = _deathSpeedModifier;
            _movement.RemoveKnockback();

            if (_deathSpeedModifier > 0)
            {
                _movement.ChangeMovementType(EMovementPattern.MoveAwayFromTarget);
            }
            else
            {
                _movement.ChangeMovementType(EMovementPattern.StandStill);
            }
        }

        yield return new WaitForBeatSeconds(_deathDuration);

        // With a fade of 0.25 s and a modifier of 5, at 0.125 s elapsed speed is 2.5 and alpha
        // 0.5; a zero or negative duration skips the loop, and overshooting elapsed stays clamped
        // because Mathf.Lerp clamps t.
        float elapsed = 0f;
        float fadeDuration = (float)_fadeDuration.GetSeconds();
        while (fadeDuration > 0 && elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;

            if (_movement != null)
            {
                _movement.SpeedIntensity = Mathf.Lerp(_deathSpeedModifier, 0f, (elapsed / fadeDuration));
            }

            if(_renderers.Count > 0)
            {
                foreach (SpriteRenderer renderer in _renderers)
                {
                    if (renderer != null)
                    {
                        Color color = renderer.color;
                        color.a = Mathf.Lerp(1, 0, (elapsed / fadeDuration));
                        renderer.color = color;
                    }
                }
            }

            yield return null;
        }

        // Everything the death changed is put back before soft destruction, so a reused enemy
        // starts with speed 1, collider on, opaque sprites, its own pattern and its weapon.
        if (_movement != null)
        {
            _movement.SpeedIntensity = 1f;
        }
        if (_collider != null)
        {
            _collider.enabled = true;
        }
        if (_renderers.Count > 0)
        {
            foreach (SpriteRenderer renderer in _renderers)
            {
                if (renderer != null)
                {
                    Color color = renderer.color;
                    color.a = 1;
                    renderer.color = color;
                }
            }
        }

        if (_movement != null && _storedMovementPattern != EMovementPattern.Invalid)
        {
            _movement.ChangeMovementType(_storedMovementPattern);
            _movement.SpeedIntensity = 1f; // do not erase this, only outcome is bugs, innacuracies and crashes
            _storedMovementPattern = EMovementPattern.Invalid;
        }

        if (_health != null && _health is EnemyHealth)
        {
            (_health as EnemyHealth).CancelDamageFlash();
        }

        if (_enemyWeapon != null)
        {
            _enemyWeapon.SetActive(true);
        }

        // Cleared before SoftDestroy runs, so SoftDestroy skips its own restore branch and does
        // not try to stop this routine.
        _deathRoutine = null;

        if (_manuallyInitialized != null && gameObject.activeInHierarchy)
        {
            _manuallyInitialized.SoftDestroy();
        }
    }

    /// <summary>
    /// For a stat already tracked, the inverted old upgrade is applied first, then the entry is
    /// replaced with the current buffed upgrade and applied. An untracked stat is added and
    /// applied.
    /// </summary>
    private void OnStatsChanged(ECharacterStatType type)
    {
        if (!_characterStatsAreApplied) return;

        if (PlayerSkills.IsCharacterStatWeaponCompatible(type))
        {
            if (_statModifications.ContainsKey(type))
            {
                _statModifications[type].Invert();
                ApplyStat(type);

                _statModifications[type] = _characterStats.GetBuffedStat(type).GetStatUpgrade();
            }
            else
            {
                _statModifications.Add(type, _characterStats.GetBuffedStat(type).GetStatUpgrade());
            }

            ApplyStat(type);
        }
    }

    private void InitializeStatBuffs()
    {
        foreach (ECharacterStatType type in Enum.GetValues(typeof(ECharacterStatType)))
        {
            if (PlayerSkills.IsCharacterStatWeaponCompatible(type))
            {
                _statModifications.Add(type, _characterStats.GetBuffedStat(type).GetStatUpgrade());
            }
        }
    }

    /// <summary>
    /// Requires _statModifications to hold type; otherwise the indexer throws.
    /// </summary>
    protected virtual void ApplyStat(ECharacterStatType type)
    {
        foreach (InitialStats item in _initialWeaponStats)
        {
            item.UpdateStaticStatBuff(PlayerSkills.CharacterToWeaponStat(type), _statModifications[type]);
        }
    }
    /// <summary>
    /// Only the weapon buffs are cleared; _statModifications is kept, so the next ApplyStats pushes
    /// the same upgrades again.
    /// </summary>
    protected virtual void RemoveStats()
    {
        foreach (InitialStats item in _initialWeaponStats)
        {
            if (item != null)
            {
                item.ClearStaticBuffs();
            }
        }

        _characterStatsAreApplied = false;
    }
    protected virtual void ApplyStats()
    {
        // With no weapon stats it returns before setting the flag, so later stat changes stay
        // ignored.
        if (_initialWeaponStats.Count == 0) return;

        foreach (var item in _statModifications)
        {
            foreach (InitialStats weaponStats in _initialWeaponStats)
            {
                weaponStats.UpdateStaticStatBuff(PlayerSkills.CharacterToWeaponStat(item.Key), item.Value);
            }
        }

        _characterStatsAreApplied = true;
    }

    /// <summary>
    /// Needs a Health reference, and for an EnemyContext a _rotationPivot; buffs are applied only
    /// if not already applied.
    /// </summary>
    public virtual void EarlyInitialize(InitializationContext context)
    {
        Health.CleanseStatuses();

        if (context is EnemyContext enemyContext)
        {
            _rotationPivot.transform.rotation = enemyContext.Rotation;
        }

        if(!_characterStatsAreApplied)
        {
            ApplyStats();
        }
    }

    public virtual void Initialize(InitializationContext context)
    {
        Initialize_Internal(context);
        enabled = true;
    }

    public virtual void LateInitialize(InitializationContext context)
    {

    }

    /// <summary>
    /// Disables the component until Initialize; the stat snapshot follows the same once-only rule
    /// as Awake.
    /// </summary>
    public virtual void PrepareForUsage()
    {
        if (_manuallyInitialized == null)
        {
            _manuallyInitialized = GetComponent<ManuallyInitialized>();
        }
        if (_characterStats == null)
        {
            _characterStats = GetComponent<CharacterStats>();

            InitializeStatBuffs();
        }

        enabled = false;
    }

    /// <summary>
    /// A running death routine here means soft destruction came from elsewhere mid-death, so the
    /// routine's restore steps are done here instead. The state is restored even when the coroutine
    /// host is gone and the routine cannot be stopped.
    /// </summary>
    public virtual void SoftDestroy()
    {
        enabled = false;
        if (_deathRoutine != null)
        {
            if (CoroutinesForNonBehaviours.Instance != null)
            {
                CoroutinesForNonBehaviours.StopThisCoroutine(_deathRoutine);
                _deathRoutine = null;
            }

            if (_movement != null && _storedMovementPattern != EMovementPattern.Invalid)
            {
                _movement.ChangeMovementType(_storedMovementPattern);
                _movement.SpeedIntensity = 1f; // do not erase this, only outcome is bugs, innacuracies and crashes
                _storedMovementPattern = EMovementPattern.Invalid;
            }
            if (_renderers != null && _renderers.Count > 0)
            {
                foreach (SpriteRenderer renderer in _renderers)
                {
                    if (renderer != null)
                    {
                        Color color = renderer.color;
                        color.a = 1;
                        renderer.color = color;
                    }
                }
            }
            if (_enemyWeapon != null)
            {
                _enemyWeapon.SetActive(true);
            }
            if (_collider != null)
            {
                _collider.enabled = true;
            }
        }

        if (_characterStatsAreApplied)
        {
            RemoveStats();
        }

        if(_health != null)
        {
            _health.DisableHealthbar();
        }

        OnSoftDestroy?.Invoke();
    }
}
