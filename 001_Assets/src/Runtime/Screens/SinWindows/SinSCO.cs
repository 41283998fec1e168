/*
 * Holds one sin's presentation and skill data: window sprites, localized name and job, weapons,
 * passives, unlockable skills keyed by int, and two dialogue lists. Initialize fills an instance
 * from another and then appends the skills unlocked in save data. The copy constructor copies the
 * same fields but leaves out UnlockableSkills and save data. Lists are copied into new lists, so
 * appending unlocked entries never alters the source's lists, though the elements themselves are
 * shared.
 */
using I2.Loc;
using Peldedex;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

[CreateAssetMenu]
public class SinSCO
    : SerializedScriptableObject
{
    public ESin Sin;

    [Header("Sin Window")]
    public Sprite SinVisual;
    public Sprite SinVinyl;

    [Header("Sin Name")]
    public LocalizedString SinName = null;
    public LocalizedString SinJob = null;

    [Header("Sin Skills")]
    public List<WeaponSO> Weapons = new List<WeaponSO>();

    [Space]
    public List<PassiveSco> Passives = new List<PassiveSco>();

    [Space]
    public Dictionary<int, ScriptableObject> UnlockableSkills = new Dictionary<int, ScriptableObject>();

    public List<DialogueOption> FirstTimeDialogueOptions = new List<DialogueOption>();
    public List<DialogueOption> GeneralDialogueOptions = new List<DialogueOption>();

    public SinSCO(SinSCO other)
    {
        Sin = other.Sin;
        SinName = other.SinName;
        SinJob = other.SinJob;
        Weapons = new List<WeaponSO>(other.Weapons);
        Passives = new List<PassiveSco>(other.Passives);

        SinVisual = other.SinVisual;
        SinVinyl = other.SinVinyl;

        FirstTimeDialogueOptions = new List<DialogueOption>(other.FirstTimeDialogueOptions);
        GeneralDialogueOptions = new List<DialogueOption>(other.GeneralDialogueOptions);
    }

    public void Initialize(SinSCO other)
    {
        Sin = other.Sin;
        SinName = other.SinName;
        SinJob = other.SinJob;
        Weapons = new List<WeaponSO>(other.Weapons);
        Passives = new List<PassiveSco>(other.Passives);
        UnlockableSkills = new Dictionary<int, ScriptableObject>(other.UnlockableSkills);

        // The saved integer is a bit mask, where key k is unlocked when bit k is set, so 5 (binary
        // 101) unlocks keys 0 and 2. C# masks an int shift count to five bits, so key 32 tests the
        // same bit as key 0.
        if (SaveData.TryGetInt("UnlockedWeapons" + Sin.ToString(), out int unlockedWeaponFlag))
        {
            foreach (KeyValuePair<int, ScriptableObject> item in UnlockableSkills)
            {
                if ((unlockedWeaponFlag & (1 << item.Key)) != 0)
                {
                    // Entries that are neither WeaponSO nor PassiveSco are skipped.
                    if (item.Value is WeaponSO weaponSco)
                    {
                        Weapons.Add(weaponSco);
                    }
                    else if (item.Value is PassiveSco passiveSco)
                    {
                        Passives.Add(passiveSco);
                    }
                }
            }
        }

        SinVisual = other.SinVisual;
        SinVinyl = other.SinVinyl;

        FirstTimeDialogueOptions = new List<DialogueOption>(other.FirstTimeDialogueOptions);
        GeneralDialogueOptions = new List<DialogueOption>(other.GeneralDialogueOptions);
    }
}

/// <summary>
/// Pairs a localized line with the FMOD event played for it.
/// </summary>
public struct DialogueOption
{
    public LocalizedString DialogueString;
    public EventReference DialogueEvent;

    public DialogueOption(LocalizedString dialogueString, EventReference dialogueEvent)
    {
        DialogueString = dialogueString;
        DialogueEvent = dialogueEvent;
    }
}
