/*
 * Maps each weapon type to its prefab through an inspector-filled array.
 */
using System;
using System.Linq;
using UnityEngine;

public class PlayerWeaponReference : MonoBehaviour
{
    [Serializable]
    private struct WeaponPrefabPair
    {
        public EPlayerWeaponType type;
        public GameObject prefab;
    }

    [SerializeField]
    private WeaponPrefabPair[] weapons;

    public GameObject GetWeaponReference(EPlayerWeaponType type)
    {        
        // LINQ First returns the first matching entry and throws when no entry has the type.
        return weapons.First(w => w.type == type).prefab;
    }

}
