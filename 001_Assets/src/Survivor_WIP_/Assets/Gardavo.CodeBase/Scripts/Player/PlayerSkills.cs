/*
 * Manages the player's combat loadout: a main weapon, a grid of sub weapons held in ActiveWeapons,
 * and a list of passives, all created from Addressables and fired in time with PaceController
 * beats. Start subscribes Shoot to the beat and hooks game start to InitializeStartingSkills,
 * which queues asynchronous creation coroutines; each one waits in SkillCreation, which records
 * the instance in _createdSkills so it can be released later. Every loadout change is wrapped in
 * the OnPre/OnPost delegates, which Awake wires to PreWeaponsChanged/PostWeaponsChanged and their
 * passive twins, so static buffs are cleared and then rebuilt. Player stat changes reach weapons
 * and passives through _statModifications in OnStatsChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Peldedex.UserSettings;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

[RequireComponent(typeof(PlayerCharacterStats))]
public class PlayerSkills : SerializedMonoBehaviour
{
    /// <summary>
    /// The sub weapon grid is WEAPON_COLUMNS (4) beat columns of WEAPON_ROWS (3) slots, so 4 × 3
    /// gives these 12 usable slots (0–11).
    /// </summary>
    public const int MAX_ACTIVE_WEAPON_AMOUNT = 12;
    /// <summary>
    /// Size that InitializeStartingSkills gives ActiveWeapons: one slot more than the 12 in the
    /// grid, and no beat column reaches it.
    /// </summary>
    public const int MAX_INACTIVE_WEAPON_AMOUNT = 13;
    public const int MAX_PASSIVES_AMOUNT = 7;
    public const int WEAPON_COLUMNS = 4;
    public const int WEAPON_ROWS = 3;
    public const int PATTERN_ROWS = 5;
    [Tooltip("These are not linked to a sin and have common rarity")]
    [SerializeField] List<WeaponSO> _initialWeapons = new();
    [Space]
    [Tooltip("These are not linked to a sin and have common rarity")]
    [SerializeField] List<PassiveSco> _initialPassives = new();
    /// <summary>
    /// Beat column fired by the next Shoot; the WeaponIndex setter keeps it wrapped.
    /// </summary>
    [SerializeField] int _weaponIndex = 0;
    /// <summary>
    /// When true, the main weapon fires only while _activationArea reports nearby targets; see
    /// ShouldFireMainAttack.
    /// </summary>
    [SerializeField] bool _mainUsesActivationArea = true;
    /// <summary>
    /// Same gating as above, but for the sub weapons fired in Shoot_Internal.
    /// </summary>
    [SerializeField] bool _subUsesActivationArea = false;
    [SerializeField] PlayerSkillActivationArea _activationArea;
    [Space]
    [SerializeField] int _amountOfEmpoweredSlots = 2;
    /// <summary>
    /// Buffs that PostWeaponsChanged adds to whatever weapon sits in an empowered slot, so the
    /// bonus belongs to the slot, not to the weapon.
    /// </summary>
    [SerializeField] Dictionary<EWeaponStatType, BaseStatUpgrade> _empoweredBuff = new();
    [Space]
    public List<PlayerActive> ActiveWeapons = new();
    [Space]
    [SerializeField] WeaponSO _initialMainWeapon;
    public WeaponSO InitialMainWeapon { get { return _initialMainWeapon; } }
    [Space]
    [SerializeField] bool _allowWeaponOverride = false;

    public List<PlayerPassive> Passives { get; } = new();
    public int PassiveCount => Passives.Count;
    public PlayerActive MainWeapon { get; private set; }
    public bool MainUsesActivationArea
    {
        get { return _mainUsesActivationArea; }
        set { _mainUsesActivationArea = value; }
    }
    /// <summary>
    /// True when a main weapon exists and area gating is off, no area is assigned, or the area has
    /// targets.
    /// </summary>
    public bool ShouldFireMainAttack => MainWeapon != null
        && (!_mainUsesActivationArea || _activationArea == null || _activationArea.HasNearbyTargets);
    public delegate void OnSkillAddedEvent(int index);
    public delegate void OnWeaponFiredEvent(bool mainWeapon, PlayerActive weapon);
    public delegate void OnWeaponsChangedEvent();
    [HideInInspector] public OnWeaponFiredEvent OnWeaponFired;
    /// <summary>
    /// Raised in place of OnWeaponFired when a weapon's turn comes but it is skipped or the slot is
    /// empty.
    /// </summary>
    [HideInInspector] public OnWeaponFiredEvent OnWeaponLocked;
    [HideInInspector] public OnWeaponsChangedEvent OnPreWeaponsChanged;
    [HideInInspector] public OnWeaponsChangedEvent OnPostWeaponsChanged;
    [HideInInspector] public OnWeaponsChangedEvent OnPostWeaponsEquiped;
    [HideInInspector] public OnWeaponsChangedEvent OnPrePassiveChanged;
    [HideInInspector] public OnWeaponsChangedEvent OnPostPassiveChanged;
    [HideInInspector] public OnSkillAddedEvent OnWeaponAdded;
    [HideInInspector] public OnWeaponsChangedEvent OnMainWeaponChanged;
    [HideInInspector] public OnSkillAddedEvent OnPassiveAdded;
    [HideInInspector] public OnWeaponsChangedEvent OnSummonSpawned;
    [HideInInspector] public OnWeaponsChangedEvent OnSummonDied;
    /// <summary>
    /// Every instance created per asset reference, so RemoveWeaponEventless and OnDestroy can
    /// release it through that same reference.
    /// </summary>
    Dictionary<AssetReference, List<GameObject>> _createdSkills = new();
    /// <summary>
    /// Weapon-stat upgrades derived from the player's character stats, filled in Awake and
    /// refreshed in OnStatsChanged.
    /// </summary>
    Dictionary<EWeaponStatType, BaseStatUpgrade> _statModifications = new();
    [SerializeField] SettingsScriptableEvent<bool> _autoAimEvent;
    PlayerCharacterStats _playerStats;
    /// <summary>
    /// True once _statModifications has been pushed onto the current weapons; PreWeaponsChanged
    /// clears it so the next rebuild applies them again.
    /// </summary>
    bool _playerStatsAreApplied;
    /// <summary>
    /// Same flag for passives, cleared by PrePassiveChanged and set by PostPassiveChanged.
    /// </summary>
    bool _playerStatsPassivesAreApplied;
    List<int> _empoweredSlots = new();
    bool _autoAimEnabled = false;

    public int WeaponIndex
    {
        get
        {
            return _weaponIndex;
        }
        // The value is reduced modulo 4 and falls back to 0 if that column does not exist yet, so
        // Shoot cycles 0→1→2→3→0; for example, 4 becomes 0.
        set
        {
            value %= WEAPON_COLUMNS;
            if (value >= ActiveWeapons.Count)
            {
                _weaponIndex = 0;
                return;
            }
            _weaponIndex = value;
        }
    }

    public bool IsEmpowered(int index)
    {
        return _empoweredSlots.Contains(index);
    }

    /// <summary>
    /// Picks _amountOfEmpoweredSlots different slots in 0–11, because Random.Range with ints
    /// excludes the upper bound. The retry loop rerolls repeats but gives up once all 12 are taken,
    /// so a count above 12 adds repeated slots.
    /// </summary>
    void InitializeEmpowerment()
    {
        for (int i = 0; i < _amountOfEmpoweredSlots; i++)
        {
            int slot = UnityEngine.Random.Range(0, MAX_ACTIVE_WEAPON_AMOUNT);
            while (_empoweredSlots.Contains(slot) && _empoweredSlots.Count < MAX_ACTIVE_WEAPON_AMOUNT)
            {
                slot = UnityEngine.Random.Range(0, MAX_ACTIVE_WEAPON_AMOUNT);
            }
            _empoweredSlots.Add(slot);
        }
    }

    /// <summary>
    /// kills the skill controller
    /// </summary>
    public void Kill()
    {
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(Shoot);
        }
        enabled = false;
    }
    /// <summary>
    /// Returns the three slots of one beat column, e.g. index 2 gives slots 6, 7 and 8; GetRange
    /// throws if the range runs past the list.
    /// </summary>
    public List<PlayerActive> GetWeaponsForIndex(int index)
    {
        return ActiveWeapons.GetRange(index * WEAPON_ROWS, WEAPON_ROWS);
    }
    /// <summary>
    /// Counts non-null sub weapons and the main weapon whose tags contain every flag in tags;
    /// because of HasFlag, passing 0 counts them all.
    /// </summary>
    public int GetAmountOfWeaponsWithTags(EPlayerWeaponTags tags)
    {
        int amount = 0;
        foreach (var item in ActiveWeapons)
        {
            if (item != null && item.WeaponTags.HasFlag(tags))
                amount++;
        }

        if (MainWeapon != null && MainWeapon.WeaponTags.HasFlag(tags))
            amount++;

        return amount;
    }
    /// <summary>
    /// Maps a slot to its beat column (slot 7 gives column 2), or -1 when the weapon is not in the
    /// list.
    /// </summary>
    public int GetWeaponBeatIndex(PlayerActive weapon)
    {
        if (ActiveWeapons.Contains(weapon))
        {
            return ActiveWeapons.IndexOf(weapon) / WEAPON_ROWS;
        }
        return -1;
    }
    public bool IsWeaponAtBeatIndex(int index, PlayerActive weapon)
    {
        return GetWeaponsForIndex(index).Contains(weapon);
    }

    /// <summary>
    /// Swaps two weapons
    /// </summary>
    /// <param name="firstIndex">Index of the first weapon to swap</param>
    /// <param name="secondIndex">Index of the second weapon to swap</param>
    public void SwapWeapons(int firstIndex, int secondIndex)
    {
        OnPreWeaponsChanged?.Invoke();
        (ActiveWeapons[secondIndex], ActiveWeapons[firstIndex]) = (ActiveWeapons[firstIndex], ActiveWeapons[secondIndex]);
        OnPostWeaponsChanged?.Invoke();
        OnPostWeaponsEquiped?.Invoke();
    }

    /// <summary>
    /// Swaps three weapons
    /// </summary>
    /// <param name="firstIndex">Index of the first weapon to swap</param>
    /// <param name="secondIndex">Index of the second weapon to swap</param>
    /// <param name="thirdIndex">Index of the third weapon to swap</param>
    public void SwapWeapons(int firstIndex, int secondIndex, int thirdIndex)
    {
        OnPreWeaponsChanged?.Invoke();
        (ActiveWeapons[firstIndex], ActiveWeapons[secondIndex], ActiveWeapons[thirdIndex]) =
            (ActiveWeapons[thirdIndex], ActiveWeapons[firstIndex], ActiveWeapons[secondIndex]);
        OnPostWeaponsChanged?.Invoke();
        OnPostWeaponsEquiped?.Invoke();
    }

    /// <summary>
    /// Removes a sub weapon with a full buff rebuild around it; RemoveWeaponEventless is the
    /// variant with no events.
    /// </summary>
    public void RemoveWeapon(int index)
    {
        OnPreWeaponsChanged?.Invoke();
        RemoveWeaponEventless(index);
        OnPostWeaponsChanged?.Invoke();
        OnPostWeaponsEquiped?.Invoke();
    }

    /// <summary>
    /// Finds the asset list that holds this weapon's GameObject, drops it there and releases the
    /// instance through that reference before emptying the slot. An empty slot is simply set to
    /// null again.
    /// </summary>
    void RemoveWeaponEventless(int index)
    {
        if (ActiveWeapons[index] != null)
        {
            foreach (var item in _createdSkills)
            {
                if (item.Value.Contains(ActiveWeapons[index].gameObject))
                {
                    item.Value.Remove(ActiveWeapons[index].gameObject);
                    item.Key.ReleaseInstance(ActiveWeapons[index].gameObject);
                    break;
                }
            }
        }
        ActiveWeapons[index] = null;
    }

    /// <summary>
    /// Fires only the change events, forcing a clear and rebuild of all weapon buffs after an
    /// outside change.
    /// </summary>
    public void SwapedUpgrade()
    {
        OnPreWeaponsChanged?.Invoke();
        OnPostWeaponsChanged?.Invoke();
        OnPostWeaponsEquiped?.Invoke();
    }

    /// <summary>
    /// Clears static buffs on every sub weapon and on the main weapon. Resetting the flag makes the
    /// following PostWeaponsChanged push _statModifications again.
    /// </summary>
    void PreWeaponsChanged()
    {
        for (int i = 0, count = ActiveWeapons.Count; i < count; i++)
        {
            PlayerActive weapon = ActiveWeapons[i];
            if (weapon != null)
            {
                weapon.ClearStaticBuffs();
            }
        }
        if (MainWeapon != null)
        {
            MainWeapon.ClearStaticBuffs();
        }
        _playerStatsAreApplied = false;
    }
    /// <summary>
    /// Rebuilds weapon buffs in one pass over the slots: player stat upgrades if not yet applied,
    /// empowered buffs for empowered slots, and buff links. It also counts how many buffs target
    /// each slot.
    /// </summary>
    void PostWeaponsChanged()
    {
        // Per-slot count of buffs targeting that slot, sized to match ActiveWeapons.
        List<int> shapeBuffsDict = new();
        for (int i = 0, count = ActiveWeapons.Count; i < count; i++)
        {
            shapeBuffsDict.Add(0);
        }
        for (var i = 0; i < ActiveWeapons.Count; i++)
        {
            PlayerActive weapon = ActiveWeapons[i];

            if (weapon != null)
            {
                if (!_playerStatsAreApplied)
                {
                    foreach (var (type, buff) in _statModifications)
                        weapon.UpdateStaticStatBuff(type, buff);
                }
                // Empowered buffs go on whenever the slot is empowered, whether or not the player
                // stats flag is already set.
                if (_empoweredSlots.Contains(i) && _empoweredBuff != null)
                {
                    foreach (var (type, buff) in _empoweredBuff)
                        weapon.UpdateStaticStatBuff(type, buff);
                }

                if (weapon.Buffs != null)
                {
                    foreach (var buff in weapon.Buffs)
                    {
                        // Each buff is told which slot its weapon holds, then reports target
                        // slots; e.g. indices [1, 4] add one to slots 1 and 4. Indices outside
                        // 0–11 are ignored.
                        buff.LinkToWeapon(this, i);
                        List<int> buffShapes = buff.GetShapeIndices();
                        if (buffShapes != null)
                        {
                            foreach (int shape in buffShapes)
                            {
                                if (shape > -1 && shape < MAX_ACTIVE_WEAPON_AMOUNT)
                                    shapeBuffsDict[shape]++;
                            }
                        }
                    }
                }
            }
        }

        // The main weapon gets the player stat upgrades here but no empowered or shape buffs.
        if (!_playerStatsAreApplied && MainWeapon)
        {
            foreach (var (type, buff) in _statModifications)
                MainWeapon.UpdateStaticStatBuff(type, buff);
        }
        _playerStatsAreApplied = true;

        // Stores the counts last, after every weapon's buffs have added to them.
        for (int i = 0, count = ActiveWeapons.Count; i < count; i++)
        {
            if (ActiveWeapons[i] != null)
            {
                ActiveWeapons[i].AmountOfBuffsReceived = shapeBuffsDict[i];
            }
        }
    }

    /// <summary>
    /// Resets the grid to 13 empty slots and queues asynchronous creation. A sub weapon takes the
    /// first free slot when its load finishes, so slots fill in completion order rather than list
    /// order.
    /// </summary>
    public void InitializeStartingSkills()
    {
        ActiveWeapons = new(Enumerable.Repeat((PlayerActive)null, MAX_INACTIVE_WEAPON_AMOUNT));
        foreach (var item in _initialWeapons)
        {
            AddWeapon(item, true);
        }
        AddWeapon(_initialMainWeapon, false);
        foreach (var item in _initialPassives)
        {
            AddPassive(item);
        }
    }

    /// <summary>
    /// Adds a given weapon
    /// </summary>
    /// <param name="weapon">Weapon to add</param>
    /// <param name="isSubWeapon">If true : adds a sub weapon, if false : adds a main weapon</param>
    public void AddWeapon(WeaponSO weapon, bool isSubWeapon = true,
        int index = -1, ERarity rarity = ERarity.Common, ESin sin = ESin.Invalid)
    {
        if (!_allowWeaponOverride & isSubWeapon && index > -1 && index < ActiveWeapons.Count
            && ActiveWeapons[index] != null)
            return;

        var weaponInstance = weapon.weaponReference.InstantiateAsync(transform, false);
        CoroutinesForNonBehaviours.StartThisCoroutine(
            WeaponCreation(weaponInstance, weapon.weaponReference,
            isSubWeapon, index, rarity, sin));
    }
    /// <summary>
    /// Runs after the instance exists: places it as a sub weapon or as the main weapon, records
    /// when the weapon type was gained in the run stats, and finally runs a Pre/Post pair so buffs
    /// are rebuilt with the new weapon included.
    /// </summary>
    IEnumerator WeaponCreation(AsyncOperationHandle<GameObject> asyncOperation,
        AssetReference assetRef, bool isSubWeapon, int givenIndex, ERarity rarity, ESin sin)
    {
        yield return SkillCreation(asyncOperation, assetRef);
        OnPreWeaponsChanged?.Invoke();
        if (isSubWeapon)
        {
            PlayerActive weaponToAdd;
            if (asyncOperation.Result.TryGetComponent(out weaponToAdd))
            {
                weaponToAdd.Skills = this;
                weaponToAdd.Sin = sin;
                if (PaceController.Instance != null &&
                    GameDataTouchpoint.Instance.RunStats != null && PaceController.Instance != null)
                {

                    GameDataTouchpoint.Instance.RunStats.
                        SetFloat("WeaponTime" + ((int)weaponToAdd.WeaponType).ToString(), PaceController.Instance.TimeSinceStart);
                }
            }
            // An explicit index first releases whatever sits there; without one, the first null
            // slot is used.
            if (givenIndex >= 0)
            {
                RemoveWeaponEventless(givenIndex);
                ActiveWeapons[givenIndex] = weaponToAdd;
            }
            else
            {
                givenIndex = ActiveWeapons.IndexOf(null);
                ActiveWeapons[givenIndex] = weaponToAdd;
            }

            // A non-common rarity is applied inside its own clear/rebuild pair, so stat buffs are
            // recomputed around the rarity change.
            if (rarity != ERarity.Common)
            {
                OnPreWeaponsChanged?.Invoke();
                weaponToAdd.ChangeRarity(rarity);
                OnPostWeaponsChanged?.Invoke();
                OnPostWeaponsEquiped?.Invoke();
            }

            OnWeaponAdded?.Invoke(givenIndex);
        }
        else
        {
            // Assigning MainWeapon raises OnMainWeaponChanged, which Awake also routes to
            // PostWeaponsChanged.
            MainWeapon = asyncOperation.Result.GetComponent<PlayerActive>();
            MainWeapon.Sin = sin;
            if (PaceController.Instance != null &&
                GameDataTouchpoint.Instance.RunStats != null && PaceController.Instance != null)
            {
                GameDataTouchpoint.Instance.RunStats.
                    SetFloat("WeaponTime" + ((int)MainWeapon.WeaponType).ToString(), PaceController.Instance.TimeSinceStart);
            }
            OnMainWeaponChanged?.Invoke();
        }

        // The Pre raised at the top of this coroutine has no Post of its own; this final pair
        // performs the rebuild. Clearing twice does no harm because PreWeaponsChanged only clears.
        OnPreWeaponsChanged?.Invoke();
        OnPostWeaponsChanged?.Invoke();
        OnPostWeaponsEquiped?.Invoke();
    }


    /// <summary>
    /// Iterates all weapons to disable/enable them
    /// </summary>
    /// <param name="value">value to change them to</param>
    public void SetActiveAllWeapons(bool value)
    {
        foreach (var item in ActiveWeapons)
        {
            if (item != null)
                item.SetActive(value);
        }
    }

    /// <summary>
    /// Beat callback: fires the current column, then advances it through the wrapping WeaponIndex
    /// setter.
    /// </summary>
    void Shoot()
    {
        Shoot_Internal(WeaponIndex);
        WeaponIndex++;
    }
    /// <summary>
    /// Aims at the pointer's world position unless auto-aim replaces it, then fires the main weapon
    /// and each sub weapon in the column. Each weapon's AquireDamage is handed a callback that
    /// shoots at the captured point.
    /// </summary>
    void Shoot_Internal(int index)
    {
        Vector2 mousePos = MainCamera.Instance.ScreenToWorldPoint(InputDistributor.Instance.GetPointerPosition(true));

        if (_autoAimEnabled)
        {
            // With no regular enemies, auto-aim targets the boss during a boss fight and otherwise
            // keeps the pointer position.
            if (EnemySpawner.Instance.SpawnedEnemies.Count == 0)
            {
                if (BossSpawner.Instance.IsInFight)
                {
                    mousePos = BossSpawner.Instance.CurrentBoss.position;
                }
            }
            else
            {
                // Picks the nearest target, starting with the boss when one is fighting. Squared
                // distances keep the same order without a square root.
                Transform autoAimEnemy = null;
                float distance = float.MaxValue;
                if (BossSpawner.Instance.IsInFight)
                {
                    autoAimEnemy = BossSpawner.Instance.CurrentBoss;
                    distance = (autoAimEnemy.position - transform.position).sqrMagnitude;
                }
                foreach (var enemy in EnemySpawner.Instance.SpawnedEnemies)
                {
                    float newDist = (enemy.position - transform.position).sqrMagnitude;
                    if (newDist < distance)
                    {
                        distance = newDist;
                        autoAimEnemy = enemy;
                    }
                }
                mousePos = autoAimEnemy.position;
            }
        }

        if (ShouldFireMainAttack)
        {
            OnWeaponFired?.Invoke(true, MainWeapon);
            MainWeapon.AquireDamage(mousePos, transform, (PlayerActive weaponToShoot, ManuallyInitialized manualInit) =>
            {
                weaponToShoot.Shoot(manualInit, mousePos, transform);
            });
        }
        else
        {
            OnWeaponLocked?.Invoke(true, MainWeapon);
        }

        var weapons = GetWeaponsForIndex(index);
        foreach (var item in weapons)
        {
            // Sub weapons share one gating check; an empty slot also raises OnWeaponLocked, with a
            // null weapon.
            if (item != null &&
                (!_subUsesActivationArea || _activationArea == null || _activationArea.HasNearbyTargets))
            {
                OnWeaponFired?.Invoke(false, item);
                item.AquireDamage(mousePos, transform, (PlayerActive weaponToShoot, ManuallyInitialized manualInit) =>
                {
                    weaponToShoot.Shoot(manualInit, mousePos, transform);
                });
            }
            else
                OnWeaponLocked?.Invoke(false, item);
        }
    }
    /// <summary>
    /// Counts passives the same way GetAmountOfWeaponsWithTags counts weapons.
    /// </summary>
    public int GetAmountOfPassivesWithTags(EPlayerWeaponTags tags)
    {
        int amount = 0;
        foreach (var item in Passives)
        {
            if (item != null && item.WeaponTags.HasFlag(tags))
                amount++;
        }
        return amount;
    }
    /// <summary>
    /// Adds a given passive
    /// </summary>
    /// <param name="passive">Passive to add</param>
    public void AddPassive(PassiveSco passive, ERarity rarity = ERarity.Common, ESin sin = ESin.Invalid)
    {
        var weaponInstance = passive.PassiveAssetReference.InstantiateAsync(transform, false);
        CoroutinesForNonBehaviours.StartThisCoroutine(
            PassiveCreated(weaponInstance, passive.PassiveAssetReference, rarity, sin));
        return;
    }
    /// <summary>
    /// Once loaded, the passive is activated and appended, so the index sent with OnPassiveAdded is
    /// its position in Passives. The closing OnPostPassiveChanged reapplies player stat upgrades to
    /// every passive.
    /// </summary>
    IEnumerator PassiveCreated(AsyncOperationHandle<GameObject> asyncOperation,
        AssetReference assetRef, ERarity rarity, ESin sin)
    {
        yield return SkillCreation(asyncOperation, assetRef);
        OnPrePassiveChanged?.Invoke();
        PlayerPassive newPassive = asyncOperation.Result.GetComponent<PlayerPassive>();
        newPassive.Sin = sin;
        if (PaceController.Instance != null &&
            GameDataTouchpoint.Instance.RunStats != null && PaceController.Instance != null)
        {

            GameDataTouchpoint.Instance.RunStats.
                SetFloat("PassiveTime" + ((int)newPassive.PassiveType).ToString(), PaceController.Instance.TimeSinceStart);
        }
        newPassive.ActivatePassive();
        Passives.Add(newPassive);
        if (rarity != ERarity.Common)
        {
            OnPrePassiveChanged?.Invoke();
            newPassive.ChangeRarity(rarity);
            OnPostPassiveChanged?.Invoke();
        }
        OnPassiveAdded?.Invoke(Passives.Count - 1);
        OnPostPassiveChanged?.Invoke();
    }
    /// <summary>
    /// Deactivates a given passive
    /// </summary>
    public void RemovePassive(int index)
    {
        OnPrePassiveChanged?.Invoke();
        if (Passives.Count > index)
            Passives[index].DeactivatePassive();
        OnPostPassiveChanged?.Invoke();
    }
    public int AmountOfSummons { get; private set; } = 0;
    public void SummonSpawned()
    {
        // The clamp keeps the counter at 0 or above if deaths are reported more often than spawns.
        AmountOfSummons = Math.Clamp(AmountOfSummons + 1, 0, int.MaxValue);
        OnSummonSpawned?.Invoke();
    }
    public void SummonDied()
    {
        AmountOfSummons = Math.Clamp(AmountOfSummons - 1, 0, int.MaxValue);
        OnSummonDied?.Invoke();
    }
    /// <summary>
    /// Clears static buffs on all passives and marks player stats as unapplied, so
    /// PostPassiveChanged pushes them again.
    /// </summary>
    void PrePassiveChanged()
    {
        for (int i = 0, count = Passives.Count; i < count; i++)
        {
            PlayerPassive weapon = Passives[i];
            if (weapon != null)
            {
                weapon.ClearStaticBuffs();
            }
        }
        _playerStatsPassivesAreApplied = false;
    }
    void PostPassiveChanged()
    {
        for (int i = 0, count = Passives.Count; i < count; i++)
        {
            PlayerPassive weapon = Passives[i];
            if (weapon != null && !_playerStatsPassivesAreApplied)
            {
                foreach (var (type, buff) in _statModifications)
                    weapon.UpdateStaticStatBuff(type, buff);
            }
        }
        _playerStatsPassivesAreApplied = true;
    }

    /// <summary>
    /// Waits for the load, then appends the instance under its asset reference; several instances
    /// of one asset share a single list.
    /// </summary>
    IEnumerator SkillCreation(AsyncOperationHandle<GameObject> asyncOperation, AssetReference assetRef)
    {
        yield return asyncOperation;
        if (!_createdSkills.ContainsKey(assetRef))
        {
            _createdSkills.Add(assetRef, new List<GameObject>() { asyncOperation.Result });
        }
        else
        {
            _createdSkills[assetRef].Add(asyncOperation.Result);
        }
    }

    #region StaticBuffs
    /// <summary>
    /// Wires the buff rebuild handlers into the change delegates, listens to PlayerCharacterStats
    /// (ensured by RequireComponent), then fills _statModifications. _playerStats must be set
    /// before InitializePlayerStatBuffs reads it.
    /// </summary>
    void Awake()
    {
        OnPostWeaponsChanged += PostWeaponsChanged;
        OnPreWeaponsChanged += PreWeaponsChanged;
        OnMainWeaponChanged += PostWeaponsChanged;
        OnPrePassiveChanged += PrePassiveChanged;
        OnPostPassiveChanged += PostPassiveChanged;

        _playerStats = GetComponent<PlayerCharacterStats>();
        _playerStats.OnStatChanged += OnStatsChanged;

        InitializePlayerStatBuffs();
        InitializeEmpowerment();
    }

    /// <summary>
    /// Registers with PaceController, fires on each beat, creates the starting loadout at game
    /// start and reads the auto-aim setting.
    /// </summary>
    void Start()
    {
        PaceController.Instance.HeroAttack = this;
        PaceController.Instance.BeatEvent.AddListener(Shoot);
        GameDataTouchpoint.Instance.OnPreStartGame += OnPreGameStart;
        if (_autoAimEvent != null)
        {
            _autoAimEnabled = _autoAimEvent.CurrentValue;
            _autoAimEvent.OnSettingUpdated += AutoAimSettingChanged;
        }

        InputDistributor.Instance.OnPlayerAutoAimPerformed += AutoAimPerformed;
    }

    /// <summary>
    /// Flips the stored setting; _autoAimEnabled itself changes only through AutoAimSettingChanged.
    /// </summary>
    private void AutoAimPerformed()
    {
        _autoAimEvent.CurrentValue = !_autoAimEvent.CurrentValue;
    }

    void AutoAimSettingChanged(bool autoAim)
    {
        _autoAimEnabled = autoAim;
    }

    void OnPreGameStart()
    {
        InitializeStartingSkills();
    }

    /// <summary>
    /// Releases every tracked instance and then the asset for each reference, and removes the
    /// subscriptions made in Awake and Start.
    /// </summary>
    void OnDestroy()
    {
        foreach (var item in _createdSkills)
        {
            foreach (var instance in item.Value)
            {
                item.Key.ReleaseInstance(instance);
            }
            if (item.Key != null) { item.Key.ReleaseAsset(); }
        }

        OnMainWeaponChanged -= PostWeaponsChanged;
        OnPreWeaponsChanged -= PreWeaponsChanged;
        OnPostWeaponsChanged -= PostWeaponsChanged;
        OnPrePassiveChanged -= PrePassiveChanged;
        OnPostPassiveChanged -= PostPassiveChanged;

        _playerStats.OnStatChanged -= OnStatsChanged;
        if (PaceController.Instance != null)
        {
            PaceController.Instance.BeatEvent.RemoveListener(Shoot);
        }

        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame -= OnPreGameStart;
        }

        if (_autoAimEvent != null)
        {
            _autoAimEvent.OnSettingUpdated -= AutoAimSettingChanged;
        }

        _createdSkills.Clear();

        InputDistributor.Instance.OnPlayerAutoAimPerformed -= AutoAimPerformed;
    }

    /// <summary>
    /// Lists the nine character stats that are copied onto weapons; LifeSteal is one of them,
    /// although CharacterToWeaponStat maps it to EWeaponStatType.Invalid.
    /// </summary>
    static public bool IsCharacterStatWeaponCompatible(ECharacterStatType type)
    {
        return type == ECharacterStatType.Damage
               || type == ECharacterStatType.CritChance
               || type == ECharacterStatType.CritDamage
               || type == ECharacterStatType.Area
               || type == ECharacterStatType.LifeSteal
               || type == ECharacterStatType.ProjectileCount
               || type == ECharacterStatType.ProjectilePierce
               || type == ECharacterStatType.ProjectileSpeed
               || type == ECharacterStatType.Knockback;
    }

    /// <summary>
    /// Adds one entry per compatible stat, keyed by the weapon stat it maps to; LifeSteal therefore
    /// lands under EWeaponStatType.Invalid.
    /// </summary>
    void InitializePlayerStatBuffs()
    {
        foreach (ECharacterStatType statType in Enum.GetValues(typeof(ECharacterStatType)))
        {
            if (IsCharacterStatWeaponCompatible(statType))
            {
                _statModifications.Add(CharacterToWeaponStat(statType), _playerStats.GetBuffedStat(statType).GetStatUpgrade());
            }
        }
    }
    /// <summary>
    /// Replaces one stat's upgrade on every weapon and passive that already has it applied. The old
    /// upgrade is inverted and pushed through UpdateStaticStatBuff, then the fresh value from
    /// PlayerCharacterStats is stored and pushed.
    /// </summary>
    void OnStatsChanged(ECharacterStatType type)
    {
        if (IsCharacterStatWeaponCompatible(type))
        {
            EWeaponStatType currentType = CharacterToWeaponStat(type);
            if (_statModifications.ContainsKey(currentType))
            {
                if (_playerStatsAreApplied)
                {
                    // Invert changes the stored object itself, and the passive loop below reuses
                    // that inverted value.
                    _statModifications[currentType].Invert();
                    for (int i = 0, count = ActiveWeapons.Count; i < count; i++)
                    {
                        PlayerActive weapon = ActiveWeapons[i];
                        if (weapon != null)
                        {
                            weapon.UpdateStaticStatBuff(currentType, _statModifications[currentType]);
                        }
                    }
                    if (MainWeapon != null)
                    {
                        MainWeapon.UpdateStaticStatBuff(currentType, _statModifications[currentType]);
                    }
                }
                if (_playerStatsPassivesAreApplied)
                {
                    for (int i = 0, count = Passives.Count; i < count; i++)
                    {
                        PlayerPassive weapon = Passives[i];
                        if (weapon != null)
                        {
                            weapon.UpdateStaticStatBuff(currentType, _statModifications[currentType]);
                        }
                    }
                }
                // Replaced only after both the weapon and the passive updates have used the
                // inverted old value.
                _statModifications[currentType] = _playerStats.GetBuffedStat(type).GetStatUpgrade();
            }
            else
            {
                _statModifications.Add(currentType, _playerStats.GetBuffedStat(type).GetStatUpgrade());
            }

            if (_playerStatsAreApplied)
            {
                for (int i = 0, count = ActiveWeapons.Count; i < count; i++)
                {
                    PlayerActive weapon = ActiveWeapons[i];
                    if (weapon != null)
                    {
                        weapon.UpdateStaticStatBuff(currentType, _statModifications[currentType]);
                    }
                }
                if (MainWeapon != null)
                {
                    MainWeapon.UpdateStaticStatBuff(currentType, _statModifications[currentType]);
                }
            }
            if (_playerStatsPassivesAreApplied)
            {
                for (int i = 0, count = Passives.Count; i < count; i++)
                {
                    PlayerPassive weapon = Passives[i];
                    if (weapon != null)
                    {
                        weapon.UpdateStaticStatBuff(currentType, _statModifications[currentType]);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Maps the eight stats that have a weapon equivalent; any other stat, including LifeSteal,
    /// returns Invalid.
    /// </summary>
    public static EWeaponStatType CharacterToWeaponStat(ECharacterStatType type)
    {
        switch (type)
        {
            case ECharacterStatType.Damage:
                return EWeaponStatType.Damage;
            case ECharacterStatType.CritChance:
                return EWeaponStatType.CritChance;
            case ECharacterStatType.CritDamage:
                return EWeaponStatType.CritDamage;
            case ECharacterStatType.Area:
                return EWeaponStatType.Area;
            case ECharacterStatType.ProjectileCount:
                return EWeaponStatType.ProjectileCount;
            case ECharacterStatType.ProjectilePierce:
                return EWeaponStatType.ProjectilePierce;
            case ECharacterStatType.ProjectileSpeed:
                return EWeaponStatType.ProjectileSpeed;
            case ECharacterStatType.Knockback:
                return EWeaponStatType.Knockback;
            default:
                return EWeaponStatType.Invalid;
        }
    }
    /// <summary>
    /// The reverse of CharacterToWeaponStat for the same eight stats; anything else returns
    /// ECharacterStatType.Invalid.
    /// </summary>
    public static ECharacterStatType WeaponToCharacterStat(EWeaponStatType type)
    {
        switch (type)
        {
            case EWeaponStatType.Damage:
                return ECharacterStatType.Damage;
            case EWeaponStatType.CritChance:
                return ECharacterStatType.CritChance;
            case EWeaponStatType.CritDamage:
                return ECharacterStatType.CritDamage;
            case EWeaponStatType.Area:
                return ECharacterStatType.Area;
            case EWeaponStatType.ProjectileCount:
                return ECharacterStatType.ProjectileCount;
            case EWeaponStatType.ProjectilePierce:
                return ECharacterStatType.ProjectilePierce;
            case EWeaponStatType.ProjectileSpeed:
                return ECharacterStatType.ProjectileSpeed;
            case EWeaponStatType.Knockback:
                return ECharacterStatType.Knockback;
            default:
                return ECharacterStatType.Invalid;
        }
    }
    #endregion
}
