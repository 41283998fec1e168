/*
 * Reports the buffed stat values of a player weapon, passive or character to the run statistics
 * tracker, under keys built from the owner's type. Start picks the key from whichever of
 * PlayerActive, PlayerPassive and CharacterStats is on the object and subscribes to that
 * component's stat-change event. For a character it also records every stat once right away.
 * OnDestroy removes the same subscriptions.
 */
using UnityEngine;

public class BasestatStattracker : MonoBehaviour
{
    private string _statTrackerKey = "";
    private string _statTrackerKeyNoCharacter = "";
    private InitialStats _linkedInitialStats;
    private CharacterStats _linkedCharacterStats;
    private RunStatTracker _runStatTracker;
   
    private void Start()
    {
        _runStatTracker = GameDataTouchpoint.Instance.RunStats;

        if (TryGetComponent(out PlayerActive _playerActive))
        {
            if (_playerActive.PlayerSkillStats != null)
            {
                // For example, weapon type 2 gives the prefix Weapon2Stat, and stat type 4 is then
                // reported as Weapon2Stat4.
                _statTrackerKey = "Weapon" + ((int)_playerActive.WeaponType).ToString() + "Stat";
                _linkedInitialStats = _playerActive.PlayerSkillStats;
            }
        }

        if (TryGetComponent(out PlayerPassive _playerPassive))
        {
            if (_playerPassive.PlayerSkillStats != null)
            {
                _statTrackerKey = "Passive" + ((int)_playerPassive.PassiveType).ToString() + "Stat";
                _linkedInitialStats = _playerPassive.PlayerSkillStats;
            }
        }

        // Each matching component overwrites _statTrackerKey, so when several are present the last
        // one checked here decides the prefix.
        if (TryGetComponent(out CharacterStats _characterStats))
        {
            _linkedCharacterStats = _characterStats;
            _linkedCharacterStats.OnStatChanged += UpdateCharacterRunStat;

            if (!StatisticsHelper.TryGetInt("CurrentPlayerCharacter", out int currChar))
            {
                currChar = 0;
            }

            // Character stats are written twice, once per character and once for all characters;
            // with character 1 and stat type 3 the keys are Player1Stat3 and PlayerStat3.
            _statTrackerKey = "Player" + currChar.ToString() + "Stat";

            _statTrackerKeyNoCharacter = "PlayerStat";

            // Initalize
            foreach (ECharacterStatType eCharacterStatType in System.Enum.GetValues(typeof(ECharacterStatType)))
            {
                // Invalid is skipped, so each real stat type is reported once before any change
                // event arrives.
                if (eCharacterStatType != ECharacterStatType.Invalid)
                {
                    UpdateCharacterRunStat(eCharacterStatType);
                }
            }
        }

        // Only a weapon or passive that has skill stats is subscribed here.
        if (_linkedInitialStats != null)
        {
            _linkedInitialStats.OnStatChanged += UpdateRunStat;
        }
    }

    private void OnDestroy()
    {
        if (_linkedCharacterStats != null)
        {
            _linkedCharacterStats.OnStatChanged -= UpdateCharacterRunStat;
        }

        if (_linkedInitialStats != null)
        {
            _linkedInitialStats.OnStatChanged -= UpdateRunStat;
        }
    }

    private void UpdateCharacterRunStat(ECharacterStatType type)
    {
        float amount = _linkedCharacterStats.GetBuffedStat(type).GetAmount();

        _runStatTracker.SetMaxFloat(_statTrackerKey + ((int)type).ToString(), amount);
        _runStatTracker.SetMaxFloat(_statTrackerKeyNoCharacter + ((int)type).ToString(), amount);
    }

    private void UpdateRunStat(EWeaponStatType type)
    {
        _runStatTracker.SetMaxFloat(_statTrackerKey + ((int)type).ToString(), _linkedInitialStats.GetBuffedStat(type).GetAmount());
    }
}
