/*
 * Extends Health for enemies: optional max health scaled by the hero's level, fractional health
 * regeneration, and damage that passes through knockback resistance, crits, flat armor, percentage
 * reduction and status flags. It also starts and cancels the damage flash, which Enemy uses during
 * its death routine.
 */
using UnityEngine;

public class EnemyHealth : Health
{
    [HeaderAttribute("Enemy Specific values")]
    [SerializeField]
    private EnemyMovement _movement;

    /// <summary>
    /// When set and a Hero exists at Awake, max health becomes the buffed base times the hero's
    /// current level, for example 40 at level 3 gives 120.
    /// </summary>
    [SerializeField]
    private bool _multiplyHPByPlayerLevel;

    /// <summary>
    /// Accumulates fractional regeneration until at least one whole point can be healed.
    /// </summary>
    private float _healthRegen;
    private float _healthRegenPerSecond;

    private float _baseMaxHealth;

    /// <summary>
    /// Set only when level scaling is active; its presence switches scaling on in OnStatChanged and
    /// Initialize.
    /// </summary>
    private HeroXPController _xpController;

    protected override void Awake()
    {
        base.Awake();

        if (_multiplyHPByPlayerLevel && Hero.Instance != null)
        {
            _xpController = Hero.Instance.HeroXPController;
            _baseMaxHealth = _linkedStats.GetBuffedStat(ECharacterStatType.MaxHealth).GetAmount();
            MaxHealth = _baseMaxHealth * _xpController.CurrentLevel;
        }

        _healthRegenPerSecond = _linkedStats.GetBuffedStat(ECharacterStatType.HealthRegen).GetAmount();
    }

    /// <summary>
    /// At 0.5 regen per second, about two seconds pass before 1 point is healed; only the whole
    /// part is healed and the remainder is kept.
    /// </summary>
    private void Update()
    {
        if (_healthRegenPerSecond != 0f && CurrentHealth < MaxHealth)
        {
            _healthRegen += _healthRegenPerSecond * Time.deltaTime;
            if (_healthRegen >= 1f)
            {
                int amount = Mathf.FloorToInt(_healthRegen);
                DoHeal(amount);
                _healthRegen -= amount;
            }
        }
    }

    /// <summary>
    /// A max health gain raises current health by the same amount, while a loss only clamps it. For
    /// example, 100 to 150 at 40 health gives 90, and 150 to 80 at 90 gives 80. Death fires only
    /// when health was above zero before the clamp and zero or less after it.
    /// </summary>
    protected override void OnStatChanged(ECharacterStatType type)
    {
        if (type == ECharacterStatType.MaxHealth)
        {
            float baseAmout = _linkedStats.GetBuffedStat(ECharacterStatType.MaxHealth).GetAmount();
            float amount = baseAmout;

            if (_xpController != null)
            {
                _baseMaxHealth = baseAmout;
                amount = _baseMaxHealth * _xpController.CurrentLevel;
            }

            float diff = amount - MaxHealth;
            MaxHealth = amount;

            if (diff > 0f)
            {
                CurrentHealth += diff;
            }

            bool alive = CurrentHealth > 0f;
            CurrentHealth = Mathf.Clamp(CurrentHealth, 0f, MaxHealth);

            if (alive && CurrentHealth <= 0f)
            {
                Death(null);
            }

            if (ShowHealthBar && _claimedHealthBar != null)
            {
                _claimedHealthBar.UpdateHealthBar(MaxHealth, CurrentHealth);
            }
        }

        if (type == ECharacterStatType.Armor)
        {
            _armor = _linkedStats.GetBuffedStat(type).GetAmount();
        }

        if (type == ECharacterStatType.DamageReduction)
        {
            _damageReduction = _linkedStats.GetBuffedStat(type).GetAmount() * 1f;
        }

        if (type == ECharacterStatType.HealthRegen)
        {
            _healthRegenPerSecond = _linkedStats.GetBuffedStat(type).GetAmount();
        }
    }

    /// <summary>
    /// Max health is rescaled to the current level before base.Initialize, so the base setup sees
    /// the level-scaled value.
    /// </summary>
    protected override void Initialize()
    {
        if (_xpController != null)
        {
            MaxHealth = _baseMaxHealth * _xpController.CurrentLevel;
        }

        base.Initialize();

        CancelDamageFlash();
    }

    /// <summary>
    /// Disabled components take no damage. Knockback resistance of zero or less gives full
    /// knockback, between zero and one scales it by (1 - resistance), and one or more blocks it.
    /// CritChance is compared on a 0 to 100 roll.
    /// </summary>
    public override float TakeDamage(DamageData damage)
    {
        if (!enabled)
        {
            return 0f;
        }

        bool isCrit = false;

        float amount = damage.PhysicalDamage;

        if (_movement != null)
        {
            if (damage.KnockbackForce != 0f && damage.KnockbackDirection != Vector2.zero)
            {
                float resistance = _linkedStats.GetBuffedStat(ECharacterStatType.KnockbackResistance).GetAmount() * ONE_PERCENT_CONVERTER;
                if(resistance <= 0f)
                    _movement.AddKnockBack((damage.KnockbackForce * damage.KnockbackDirection));
                else if(resistance < 1f)
                    _movement.AddKnockBack((1f - resistance) * damage.KnockbackForce * damage.KnockbackDirection);
            }
        }

        if (damage.CritChance > 0f && UnityEngine.Random.Range(0f, 100f) < damage.CritChance)
        {
            amount *= damage.CritDamage;
            isCrit = true;

            GameDataTouchpoint.Instance.RunStats.AddFloat("CritsTriggered", 1f);
        }

        // Armor is removed first, then the remaining share after _damageReduction is kept: 20
        // damage with armor 5 leaves 15, which is then scaled by the (100 - reduction) share.
        amount -= _armor;
        amount *= (100f - _damageReduction) * ONE_PERCENT_CONVERTER;

        if(damage.StatusTypes != EStatusType.None)
        {
            // Walks the flags by doubling from Poison to MidasTouch, so it relies on each status
            // being a single power-of-two bit in that range.
            for(EStatusType status = EStatusType.Poison; status <= EStatusType.MidasTouch; status = (EStatusType)((int)status * 2)) 
            {
                if(damage.StatusTypes.HasFlag(status))
                {
                    ApplyStatus(status, damage.Stacks);
                }
            }
        }

        // Damage is dealt only if it stays positive and keeps the raw damage's sign; armor at or
        // above the hit gives 0.
        if(amount > 0f && Mathf.Sign(damage.PhysicalDamage) == Mathf.Sign(amount))
        {
            return DoDamage(amount, isCrit, origin: damage.Origin);
        }

        return 0f;
    }

    /// <summary>
    /// Does nothing while a flash is already running.
    /// </summary>
    public void ForcePlayDamageFlash()
    {
        if(_hurtRoutine == null)
        {
            _hurtRoutine = CoroutinesForNonBehaviours.StartThisCoroutine(DamageFlash());
        }
    }

    /// <summary>
    /// Resets the flash intensity only when a flash was running.
    /// </summary>
    public void CancelDamageFlash()
    {
        if(_hurtRoutine != null)
        {
            CoroutinesForNonBehaviours.StopThisCoroutine(_hurtRoutine);
            _hurtRoutine = null;

            SetFlashIntensity(0f);
        }
    }

    protected override void Death(GameObject lastOrigin)
    {
        base.Death(lastOrigin);

        if (_claimedHealthBar != null)
        {
            _claimedHealthBar.ShowHealthBar(false);
        }
    }
}
