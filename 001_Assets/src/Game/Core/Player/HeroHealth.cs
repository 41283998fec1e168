/*
 * Hero-side health: caches evasion, health regen and the pickup bonus from the linked stats and
 * refreshes them when those stats change. It regenerates whole hit points over time, rolls evasion
 * and crits before applying armor and damage reduction, flags the low-health quest threshold, and
 * spends revives before dying.
 */
using UnityEngine;

public class HeroHealth : Health
{
    [HeaderAttribute("Hero Specific values")]
    [Tooltip("Health percentage at or below which the health quest counts as hit")]
    [Range(0f, 100f)]
    [SerializeField]
    private float _healthQuestTriggerPercentage = 10f;

    private float _evasion;
    private float _healthRegen;
    private float _healthRegenPerSecond;
    private int _revivesUsed;

    public bool HasHitHealthQuestTrigger { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        _type = DamageableType.hero;

        _evasion = _linkedStats.GetBuffedStat(ECharacterStatType.Evasion).GetAmount();
        _healthRegenPerSecond = _linkedStats.GetBuffedStat(ECharacterStatType.HealthRegen).GetAmount();
        HealthPickupBonusModifier = _linkedStats.GetBuffedStat(ECharacterStatType.HealthPickupBonus).GetAmount() * ONE_PERCENT_CONVERTER;
    }

    private void Update()
    {
        if (_healthRegenPerSecond != 0f && CurrentHealth > 0f && CurrentHealth < MaxHealth)
        {
            // Fractions build up across frames and only whole points are healed, the remainder
            // being kept: at 0.5 per second the first point comes after about two seconds.
            _healthRegen += _healthRegenPerSecond * Time.deltaTime;
            if (_healthRegen >= 1f)
            {
                int amount = Mathf.FloorToInt(_healthRegen);
                DoHeal(amount);
                _healthRegen -= amount;
            }
        }
    }

    protected override void OnStatChanged(ECharacterStatType type)
    {
        base.OnStatChanged(type);

        if (type == ECharacterStatType.Evasion)
        {
            _evasion = _linkedStats.GetBuffedStat(type).GetAmount();
        }

        if (type == ECharacterStatType.HealthRegen)
        {
            _healthRegenPerSecond = _linkedStats.GetBuffedStat(type).GetAmount();
        }

        if (type == ECharacterStatType.HealthPickupBonus)
        {
            HealthPickupBonusModifier = _linkedStats.GetBuffedStat(type).GetAmount() * ONE_PERCENT_CONVERTER;
        }
    }

    /// <summary>
    /// Disabled, immune or dead heroes take nothing, and a successful evasion roll skips the
    /// statuses as well as the damage.
    /// </summary>
    public override float TakeDamage(DamageData damage)
    {
        if (!enabled || IsImmune || CurrentHealth <= 0f)
        {
            return 0f;
        }

        if (_evasion > 0f && UnityEngine.Random.Range(0f, 100f) < _evasion)
        {
            OnEvade?.Invoke();
            return 0f;
        }

        bool isCrit = false;

        float amount = damage.PhysicalDamage;

        // CritChance is a percentage roll and CritDamage a multiplier: 20 damage with CritDamage
        // 1.5 becomes 30, then armor 5 leaves 25 before damage reduction.
        if (damage.CritChance > 0f && UnityEngine.Random.Range(0f, 100f) < damage.CritChance)
        {
            amount *= damage.CritDamage;
            isCrit = true;
        }

        amount -= _armor;
        amount *= (100f - _damageReduction) * ONE_PERCENT_CONVERTER;

        if (damage.StatusTypes != EStatusType.None)
        {
            // Statuses are applied even when armor swallows all the damage; the loop visits
            // Poison, then twice its value, four times and so on below MAX, applying each set flag
            // with damage.Stacks.
            for (EStatusType status = EStatusType.Poison; status < EStatusType.MAX; status = (EStatusType)((int)status * 2))
            {
                if (damage.StatusTypes.HasFlag(status))
                {
                    ApplyStatus(status, damage.Stacks);
                }
            }
        }

        // Damage lands only if the reduced amount is positive and has the same sign as the
        // incoming physical damage.
        if (amount > 0f && Mathf.Sign(damage.PhysicalDamage) == Mathf.Sign(amount))
        {
            return DoDamage(amount, isCrit, origin: damage.Origin);
        }

        return 0f;
    }

    /// <summary>
    /// Damage that ignores evasion, armor, damage reduction and immunity
    /// </summary>
    public float TakeTrueDamage(float amount, bool isCrit = false, GameObject origin = null)
    {
        return DoTrueDamage(amount, isCrit, EStatusType.None, origin);
    }

    protected override float DoTrueDamage(float value, bool isCrit = false, EStatusType sourceType = EStatusType.None, GameObject origin = null)
    {
        float damageTaken = base.DoTrueDamage(value, isCrit, sourceType, origin);

        if (damageTaken > 0f)
        {
            if (PlayerHurtDisplay.Instance != null)
            {
                PlayerHurtDisplay.Instance.DisplayHurt(_hurtDuration);
            }

            // Once health drops into the threshold while still alive, the flag stays set; with 10
            // percent and MaxHealth 200 it trips at 20 or less.
            if (CurrentHealth > 0f && CurrentHealth <= MaxHealth * _healthQuestTriggerPercentage * ONE_PERCENT_CONVERTER)
            {
                HasHitHealthQuestTrigger = true;
            }
        }

        return damageTaken;
    }

    protected override void Death(GameObject lastDamageOrigin = null)
    {
        // The Revives stat is truncated to an int; with 2 revives the first two deaths heal fully
        // and the third goes on to base.Death.
        if (_revivesUsed < (int)_linkedStats.GetBuffedStat(ECharacterStatType.Revives).GetAmount())
        {
            _revivesUsed++;
            FullHeal();
            return;
        }

        base.Death(lastDamageOrigin);
    }
}
