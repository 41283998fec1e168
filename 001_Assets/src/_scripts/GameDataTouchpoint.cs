/*
 * Keeps one scene-wide instance that loads a GameData asset through Addressables, exposes the
 * player's display and screenshake settings, and answers enum-keyed lookups for localized strings
 * and rarity sprites. Awake starts the asynchronous load, so GameData stays null until the load
 * callback runs, and every lookup needs that to have happened first. PrepareGame, StartGame and
 * StopGame raise the pre-start and start events and flip IsPreGame, which begins true.
 */
using QFSW.QC;
using Peldedex.Achievements;
using Peldedex.Addressables;
using Peldedex.Logs;
using Peldedex.UserSettings;
using Sirenix.Serialization;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;


public class GameDataTouchpoint : MonoBehaviour {
  #region Definitions and Variables
  public delegate void ParameterlessEvent();
  public ParameterlessEvent OnPreStartGame;
  public ParameterlessEvent OnStartGame;

  public const int MAXIMUM_DIFFICULTY = 20;
  public const int MAXIMUM_PLAYER_CHARACTERS = 3;

  [SerializeField] private AssetReference GameDataReference;

  [Header("Visual Settings")]
  [SerializeField] private SettingsScriptableEvent<bool> _showDamageNumbers;
  [SerializeField] private SettingsScriptableEvent<bool> _showHealingNumbers;
  [SerializeField] private SettingsScriptableEvent<bool> _showPickupNumbers;
  [SerializeField] private SettingsScriptableEvent<bool> _showNearbyHUD;
  [SerializeField] private SettingsScriptableEvent<int> _screenshake;

  private static GameDataTouchpoint instance;

  public static GameDataTouchpoint Instance => instance;

  public RunStatTracker RunStats => _runStats;
  [SerializeField] private RunStatTracker _runStats;

  public GameData GameData { get; private set; }

  public I2.Loc.LocalizationParamsManager LocalizationParameterManager => _localizationParamsManager;
  [SerializeField] private I2.Loc.LocalizationParamsManager _localizationParamsManager;

  public bool IsPreGame { get; private set; } = true;
  #endregion

  #region Settings
  public SettingsScriptableEvent<bool> ShowNearbyHUDEvent => _showNearbyHUD;
  public bool ShowDamageNumbers => _showDamageNumbers.CurrentValue;
  public bool ShowHealingNumbers => _showHealingNumbers.CurrentValue;
  public bool ShowPickupNumbers => _showPickupNumbers.CurrentValue;
  public bool ShowNearbyHUD => _showNearbyHUD.CurrentValue;
  public int ScreenShakeEffectiveness => _screenshake.CurrentValue;
  #endregion

  #region Unity Functions
  /// <summary>
  /// A second instance destroys its own game object and returns before assigning itself or loading,
  /// so the first instance and its data stay in use.
  /// </summary>
  private void Awake() {
    // Ensure singleton
    if (instance != null) {
      Destroy(gameObject);
      Log.PostError("Duplicate GameDataTouchpoint found destroying the latter");
      return;
    }

    instance = this;

    LoadGameData();
  }
  #endregion

  #region Pre-Start Functions
  public void PrepareGame() {
    OnPreStartGame?.Invoke();
  }
  #endregion

  #region Game Functions
  public void StartGame() {
    // The flag is cleared before the event fires, so handlers already see the game as started.
    IsPreGame = false;
    OnStartGame?.Invoke();
  }

  public void StopGame() {
    IsPreGame = true;
  }
  #endregion

  #region Loading
  public void LoadGameData() {
    // The callback copies the result into a newly created GameData so the data stays valid after
    // both the handle and the reference are released.
    GameDataReference.LoadAssetAsync<GameData>().Completed += (AsyncOperationHandle<GameData> LoadedGameData) => {
      GameData = ScriptableObject.CreateInstance<GameData>();
      GameData.CopyOtherData(LoadedGameData.Result);
      LoadedGameData.Release();
      GameDataReference.ReleaseAsset();
    };
  }
  #endregion

  #region Sin Functions
  public SinSCO GetSCOForSin(ESin requestedSin) {
    // Devil is served from its own field rather than SinPool; for other sins Find returns null
    // when no pool entry matches.
    if (requestedSin == ESin.Devil) {
      return GameData.DevilPool;
    }

    return GameData.SinPool.Find((SinSCO sin) => sin.Sin == requestedSin);
  }
  #endregion

  #region Skill Functions
  public I2.Loc.LocalizedString GetSkillTypeStringForTags(EPlayerWeaponTags tags) {
    // Checks run in priority order, so Weapon wins over Ability, and Ability wins over Passive;
    // for example, Ability plus Passive yields the ability string, and none of the three yields
    // the stat modification string.
    if (tags.HasFlag(EPlayerWeaponTags.Weapon)) {
      return GameData.WeaponLocalizedString;
    }

    if (tags.HasFlag(EPlayerWeaponTags.Ability)) {
      return GameData.AbilityLocalizedString;
    }

    if (tags.HasFlag(EPlayerWeaponTags.Passive)) {
      return GameData.PassiveLocalizedString;
    }

    return GameData.StatModificationLocalizedString;
  }

  public string GetTagsString(EPlayerWeaponTags tags) {
    string tagsString = string.Empty;
    // Goes through every enum value in declaration order and skips the three category flags; each
    // set flag that has an entry in TagStrings is appended, with ", " between names.
    foreach (EPlayerWeaponTags tag in Enum.GetValues(typeof(EPlayerWeaponTags))) {
      if (tag == EPlayerWeaponTags.Weapon || tag == EPlayerWeaponTags.Ability || tag == EPlayerWeaponTags.Passive) {
        continue;
      }

      if (tags.HasFlag(tag)) {
        if (GameData.TagStrings.ContainsKey(tag)) {
          if (tagsString != string.Empty) {
            tagsString += ", ";
          }
          tagsString += GameData.TagStrings[tag].ToString();
        }
      }
    }
    return tagsString;
  }

  public I2.Loc.LocalizedString GetStringForWeaponStat(EWeaponStatType statType, bool defaultString = true) {
    // A variant request with no variant entry recurses with the default lookup, so it returns null
    // when neither dictionary has the stat.
    if (!defaultString) {
      if (!GameData.VariantStatStrings.ContainsKey(statType)) {
        return GetStringForWeaponStat(statType);
      }
      return GameData.VariantStatStrings[statType];
    }

    if (!GameData.StatStrings.ContainsKey(statType)) {
      return null;
    }

    return GameData.StatStrings[statType];
  }

  public Sprite GetImageForRarity(ERarity rarity, bool isWeapon = false) {
    // The isWeapon flag picks the dictionary, and a rarity with no sprite there returns null.
    if (isWeapon) {
      if (!GameData.RarityWeaponVisuals.ContainsKey(rarity)) {
        return null;
      }
      return GameData.RarityWeaponVisuals[rarity];
    } else {
      if (!GameData.RarityPassiveVisuals.ContainsKey(rarity)) {
        return null;
      }
      return GameData.RarityPassiveVisuals[rarity];
    }
  }
  #endregion

  #region Rarities
  public I2.Loc.LocalizedString GetStringForRarity(ERarity rarity) {
    // Returns null for a rarity with no entry, like the status, character stat and last-upgrade
    // lookups below.
    if (!GameData.RarityStrings.ContainsKey(rarity)) {
      return null;
    }
    return GameData.RarityStrings[rarity];
  }
  #endregion

  #region Status Effect
  public I2.Loc.LocalizedString GetStringForStatus(EStatusType status) {
    if (!GameData.StatusStrings.ContainsKey(status)) {
      return null;
    }
    return GameData.StatusStrings[status];
  }
  #endregion

  #region Character Stat
  public I2.Loc.LocalizedString GetStringForCharacterStat(ECharacterStatType statType) {
    if (!GameData.CharacterStatStrings.ContainsKey(statType)) {
      return null;
    }

    return GameData.CharacterStatStrings[statType];
  }
  #endregion

  #region Last Upgrade
  public I2.Loc.LocalizedString GetStringForLastUpgrade(ELastUpgrades lastUpgrade) {
    if (!GameData.LastUpgradesStatStrings.ContainsKey(lastUpgrade)) {
      return null;
    }
    return GameData.LastUpgradesStatStrings[lastUpgrade];
  }
  #endregion

  private void OnDestroy() {
    // Only the registered instance clears the static, so a destroyed duplicate leaves the live one
    // reachable.
    if (instance == this) {
      instance = null;
    }

    GameDataReference.ReleaseAsset();
  }
}
