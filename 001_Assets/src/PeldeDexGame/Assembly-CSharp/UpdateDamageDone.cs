/*
 * Records the damage dealt by one weapon or passive into the run statistics. Each hit adds to a
 * per-source total and to the overall total, and can raise the per-source highest hit. Awake
 * subscribes to the hit event and builds the keys, Start fetches the run tracker, and OnDestroy
 * unsubscribes.
 */
using UnityEngine;

[RequireComponent(typeof(Damage))]
public class UpdateDamageDone : MonoBehaviour
{
    public EPlayerWeaponType LinkedWeaponType
    {
        get
        {
            return this._weaponType;
        }
    }

    public EPlayerPassiveType LinkedPassiveType
    {
        get
        {
            return this._passiveType;
        }
    }

    [SerializeField]
    private EPlayerWeaponType _weaponType;

    [SerializeField]
    private EPlayerPassiveType _passiveType;

    private Damage _linkedDamage;

    private RunStatTracker _runStatTracker;

    private string _saveKey = string.Empty;

    private string _highestHitSaveKey = string.Empty;

    private void Awake()
    {
        this._linkedDamage = base.GetComponent<Damage>();
        this._linkedDamage.OnHit += this.OnHit;

        // The weapon type takes precedence over the passive type. When neither is set, both keys
        // stay empty and hits are never recorded.
        if (_weaponType != EPlayerWeaponType.None)
        {
            this._saveKey = "WeaponDamage" + ((int)this._weaponType).ToString();
            this._highestHitSaveKey = "HighestHitWeapon" + ((int)this._weaponType).ToString();
            return;
        }
        if (_passiveType != EPlayerPassiveType.None)
        {
            this._saveKey = "PassiveDamage" + ((int)this._passiveType).ToString();
            this._highestHitSaveKey = "HighestHitPassive" + ((int)this._passiveType).ToString();
            return;
        }
    }

    private void Start()
    {
        this._runStatTracker = GameDataTouchpoint.Instance.RunStats;
    }

    private void OnDestroy()
    {
        if (this._linkedDamage != null)
        {
            this._linkedDamage.OnHit -= this.OnHit;
        }
    }

    /// <summary>
    /// Hits are ignored until Start has fetched the tracker. Example: 100 already stored for the
    /// source plus a 30 hit stores 130, the overall total also rises by 30, and the highest hit
    /// becomes 30 if it was lower.
    /// </summary>
    private void OnHit(float amount)
    {
        if (!string.IsNullOrEmpty(this._saveKey) && this._runStatTracker != null)
        {
            float total = amount;
            float stored;
            if (this._runStatTracker.TryGetFloat(this._saveKey, out stored))
            {
                total += stored;
            }
            this._runStatTracker.SetFloat(this._saveKey, total);
            // Reset to the raw hit so the overall total grows by this hit alone, kept apart from
            // the per-source sum.
            total = amount;
            if (this._runStatTracker.TryGetFloat(StatisticsHelper.TOTAL_DAMAGE_KEY, out stored))
            {
                total += stored;
            }
            this._runStatTracker.SetFloat(StatisticsHelper.TOTAL_DAMAGE_KEY, total);
            float highestHit;
            if (!this._runStatTracker.TryGetFloat(this._highestHitSaveKey, out highestHit))
            {
                highestHit = 0f;
            }
            if (highestHit < amount)
            {
                this._runStatTracker.SetFloat(this._highestHitSaveKey, amount);
            }
        }
    }
}
