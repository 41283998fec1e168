/*
 * Fills one run-summary row for a single skill: it names the row, tints the name by rarity, and
 * reads the skill's total damage and acquisition time from the run stat tracker to show damage,
 * time owned and damage per second. Each public Initialize overload only builds the stat keys from
 * the enum's integer value and then defers to Initialize_Internal, which reads those keys and
 * finally activates the object.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkillRunStats : MonoBehaviour
{
    [SerializeField] private Localize _skillName;
    [SerializeField] private TMP_Text _skillText;
    [SerializeField] private TMP_Text _dpsText;
    [SerializeField] private TMP_Text _damageText;
    [SerializeField] private TMP_Text _timeOwnedText;

    private const int MILLION = 1000000;
    private const int THOUSAND = 1000;

    /// <summary>
    /// Built per skill type by the Initialize overloads; for example, weapon type 3 gives
    /// "WeaponDamage3" and "WeaponTime3".
    /// </summary>
    private string _damageKey = string.Empty;
    private string _timeKey = string.Empty;

    public void Initialize(EPlayerPassiveType passiveType, LocalizedString name, ERarity rarity)
    {
        if (passiveType != EPlayerPassiveType.None)
        {
            _damageKey = "PassiveDamage" + ((int)passiveType).ToString();
            _timeKey = "PassiveTime" + ((int)passiveType).ToString();
        }

        Initialize_Internal(name, rarity);
    }

    public void Initialize(EStatusType statusType, LocalizedString name)
    {
        if (statusType != EStatusType.None)
        {
            _damageKey = "StatusDamage" + ((int)statusType).ToString();
        }

        // Status effects get no time key; passing useFullTime makes the time owned the whole run
        // so far.
        Initialize_Internal(name, ERarity.Common, true);
    }

    public void Initialize(EPlayerWeaponType weaponType, LocalizedString name, ERarity rarity)
    {
        if (weaponType != EPlayerWeaponType.None)
        {
            _damageKey = "WeaponDamage" + ((int)weaponType).ToString();
            _timeKey = "WeaponTime" + ((int)weaponType).ToString();
        }

        Initialize_Internal(name, rarity);
    }

    private void Initialize_Internal(LocalizedString name, ERarity rarity, bool useFullTime = false)
    {   
        if (_skillName != null)
        {
            _skillName.SetTerm(name.mTerm);
        }

        if (_skillText != null)
        {
            _skillText.color = ColorHelper.UnityColorFromHtml(ColorHelper.RarityColor(rarity));
        }

        if (GameDataTouchpoint.Instance != null && GameDataTouchpoint.Instance.RunStats != null)
        {
            RunStatTracker runStatTracker = GameDataTouchpoint.Instance.RunStats;

            float damage = 0.0f;

            if (_damageText != null)
            {
                // A missing or zero damage stat returns here, before the time and DPS texts are
                // set and before the object is activated at the end.
                if (!runStatTracker.TryGetFloat(_damageKey, out damage))
                {
                    return;
                }

                if (damage == 0)
                {
                    return;
                }

                // The comparisons are strict, so 2,500,000 shows "2.5m", 1,500 shows "1.5k", and
                // exactly 1,000 shows "1000".
                if (damage > MILLION)
                {
                    _damageText.text = (damage / MILLION).ToString("F1") + "m";
                }
                else if (damage > THOUSAND)
                {
                    _damageText.text = (damage / THOUSAND).ToString("F1") + "k";
                }
                else
                {
                    _damageText.text = damage.ToString("F0");
                }
            }

            float startTime = 0.0f;

            if (_timeOwnedText != null)
            {
                // With useFullTime the TryGetFloat call is skipped by short-circuiting and
                // startTime stays 0, so the elapsed time becomes the full TimeSinceStart.
                if (PaceController.Instance != null && (useFullTime || runStatTracker.TryGetFloat(_timeKey, out startTime)))
                {
                    // The stat holds the run time at which the skill was gained; for example,
                    // gained at 90 s with the run now at 300 s gives 210 s owned.
                    startTime = PaceController.Instance.TimeSinceStart - startTime;

                    System.TimeSpan time = System.TimeSpan.FromSeconds(startTime);

                    // Only the minutes and seconds components appear, so 3725 s (1 h 2 min 5 s)
                    // reads "02:05".
                    _timeOwnedText.text = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
                }
            }

            // startTime is only positive if the time branch ran, so DPS is skipped when there is
            // no time text or time stat; for example, 4,200 damage over 210 s shows "20".
            if (_dpsText != null && startTime > 0.0f)
            {
                float dps = damage / startTime;

                if (dps > MILLION)
                {
                    _dpsText.text = (dps / MILLION).ToString("F1") + "m";
                }
                else if (dps > THOUSAND)
                {
                    _dpsText.text = (dps / THOUSAND).ToString("F1") + "k";
                }
                else
                {
                    _dpsText.text = dps.ToString("F0");
                }
            }
        }

        // Reached only when the damage stat was found and non-zero, or when there is no damage
        // text or no tracker.
        gameObject.SetActive(true);
    }
}
