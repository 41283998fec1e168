/*
 * Serialized configuration asset, created from the ScriptableObjects/Enemies menu, that holds a
 * run's starting weapon list and weapon stats, the weapon pool, tempo, spawn waves, magnet and XP
 * settings, and growth coefficients; it carries data only and has no behaviour of its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Weapon_Data", menuName = "ScriptableObjects/Enemies/Weapon_Data", order = 1)]
public class WeaponData : ScriptableObject
{
    public List<WeaponSO> initialWeapons;
    public float initialLaserDamage;
    public float initialGuitarHolyDamage;
    public int initialGuitarHolyDamageDurationBeat;
    public float initialDrumDamage;
    public float initialDrumRange;
    /// <summary>
    /// Range only limits the Inspector slider to 0..1; values assigned from code are not clamped.
    /// </summary>
    [Range(0, 1)]
    public float initialVoiceSlowdownIntensity;
    public int initialVoiceSlowdownDurationBeat;

    [Range(0, 1)]
    public float damageStepUpCoeffPerWeapon;

    public List<WeaponSO> weaponPool;

    /// <summary>
    /// The Inspector value is bounded to 1..360, and new assets start at 120.
    /// </summary>
    [Range(1, 360)]
    public int BPM = 120;

    public List<EnemySpawnPeriod> spawnWaves;

    public float initialMagnetRadius;

    [Tooltip("XP bar length = current level * XPTresholdCoeff")]
    public int xPTresholdCoeff;

    public bool fullHealthAtLevelUp;

    [Range(0, 1)]
    public float damageStepUpCoeff;
    [Range(0, 1)]
    public float radiusStepUpCoeff;
    [Range(0, 1)]
    public float heroHealthStepUpCoeff;
    [Range(0, 1)]
    public float magnetRangeStepUpCoeff;
    [Range(0, 1)]
    public float weaponDamageStepUpCoeff;
    [Range(0, 1)]
    public float weaponHolyDamageStepUpCoeff;
    [Range(0, 1)]
    public float weaponRangeStepUpCoeff;

}
