/*
 * Spawns one SkillRunStats row under _parent for the main weapon, then each active weapon, each
 * passive and each status type, in that order, and records every spawned row so it can be released
 * when this object is destroyed. Rows are created one at a time inside the Start coroutine, which
 * waits on each Addressables instantiation before reading its result and calling the matching
 * Initialize overload. A spawned object without a SkillRunStats component is released and ends the
 * whole sequence, so no later rows are created.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Peldedex;
using Peldedex.Addressables;
using Peldedex.Logs;

public class SkillsRunStats : MonoBehaviour
{
    [SerializeField] private Transform _parent;
    [SerializeField] private AssetReferenceGameObject _displayPrefab;

    /// <summary>
    /// Only rows that had a SkillRunStats component are recorded here, and OnDestroy releases
    /// exactly these.
    /// </summary>
    private List<GameObject> _displayList = new List<GameObject>();

    private IEnumerator Start()
    {
        // One wrapper is reused for every spawn, so each Result is read immediately after its own
        // yield.
        AddressableWrapper<GameObject> displayRef = new AddressableWrapper<GameObject>(_displayPrefab);

        PlayerActive mainWeapon = Hero.Instance.PlayerSkills.MainWeapon;

        if (mainWeapon != null)
        {
            yield return AddressableLoadHelper.InstantiateAddressable(displayRef, _parent, false);

            GameObject display = displayRef.Result;

            SkillRunStats runStats;
            if (display.TryGetComponent(out runStats))
            {
                _displayList.Add(display);

                runStats.Initialize(mainWeapon.WeaponType, mainWeapon.SkillName, mainWeapon.Rarity);
            }
            else
            {
                Log.PostWarning($"The game object spawned does not have a {nameof(SkillRunStats)} component, destroying it");

                AddressableLoadHelper.ReleaseAddressableInstance(display);

                // Stops the coroutine entirely, so the active weapon, passive and status rows
                // after this one are not spawned.
                yield break;
            }
        }

        // Null entries are skipped without spawning anything, so empty weapon slots produce no
        // row.
        foreach (PlayerActive weapon in Hero.Instance.PlayerSkills.ActiveWeapons)
        {
            if (weapon == null)
            {   
                continue;
            }

            yield return AddressableLoadHelper.InstantiateAddressable(displayRef, _parent, false);

            GameObject display = displayRef.Result;

            SkillRunStats runStats;
            if (display.TryGetComponent(out runStats))
            {
                _displayList.Add(display);

                runStats.Initialize(weapon.WeaponType, weapon.SkillName, weapon.Rarity);
            }
            else
            {
                Log.PostWarning($"The game object spawned does not have a {nameof(SkillRunStats)} component, destroying it");

                AddressableLoadHelper.ReleaseAddressableInstance(display);

                yield break;
            }
        }

        foreach (PlayerPassive passive in Hero.Instance.PlayerSkills.Passives)
        {
            if (passive == null)
            {
                continue;
            }

            yield return AddressableLoadHelper.InstantiateAddressable(displayRef, _parent, false);

            GameObject display = displayRef.Result;

            SkillRunStats runStats;
            if (display.TryGetComponent(out runStats))
            {
                _displayList.Add(display);

                runStats.Initialize(passive.PassiveType, passive.SkillName, passive.Rarity);
            }
            else
            {
                Log.PostWarning($"The game object spawned does not have a {nameof(SkillRunStats)} component, destroying it");

                AddressableLoadHelper.ReleaseAddressableInstance(display);

                yield break;
            }
        }

        // Enum.GetValues returns the values sorted by their underlying value, so status rows
        // appear in that order; None is skipped because it names no status.
        foreach (EStatusType statusType in System.Enum.GetValues(typeof(EStatusType)))
        {
            if (statusType == EStatusType.None)
            {
                continue;
            }

            yield return AddressableLoadHelper.InstantiateAddressable(displayRef, _parent, false);

            GameObject display = displayRef.Result;

            SkillRunStats runStats;
            if (display.TryGetComponent(out runStats))
            {
                _displayList.Add(display);

                // Status rows take their display name from GameDataTouchpoint and pass no rarity,
                // which Initialize turns into Common with the full run time.
                runStats.Initialize(statusType, GameDataTouchpoint.Instance.GetStringForStatus(statusType));
            }
            else
            {
                Log.PostWarning($"The game object spawned does not have a {nameof(SkillRunStats)} component, destroying it");

                AddressableLoadHelper.ReleaseAddressableInstance(display);

                // This is the last loop, so break ends the coroutine just as yield break does
                // above.
                break;
            }
        }
    }

    private void OnDestroy()
    {
        // Rows are released through the same asset reference that spawned them, and then the
        // reference's own asset is released; the null check skips rows that have already been
        // destroyed.
        if (_displayPrefab != null)
        {
            foreach (GameObject display in _displayList)
            {
                if (display != null)
                {
                    _displayPrefab.ReleaseInstance(display);
                }
            }

            _displayPrefab.ReleaseAsset();
        }
    }
}
