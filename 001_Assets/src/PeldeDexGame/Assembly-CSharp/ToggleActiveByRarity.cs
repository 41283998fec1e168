/*
 * Switches sibling behaviours on and off when the linked weapon's rarity changes, using per-rarity
 * lists set in the inspector. Only the new rarity's lists are consulted, and nothing done for the
 * old rarity is reverted. The handler is subscribed in Awake and removed in OnDestroy.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[RequireComponent(typeof(PlayerActive))]
public class ToggleActiveByRarity : SerializedMonoBehaviour
{
    [SerializeField]
    private Dictionary<ERarity, List<MonoBehaviour>> _objectsToEnable = new Dictionary<ERarity, List<MonoBehaviour>>();

    [SerializeField]
    private Dictionary<ERarity, List<MonoBehaviour>> _objectsToDisable = new Dictionary<ERarity, List<MonoBehaviour>>();

    private PlayerActive _linkedWeapon;

    private void Awake()
    {
        this._linkedWeapon = base.GetComponent<PlayerActive>();
        this._linkedWeapon.OnRarityChanged += this.OnRarityChanged;
    }

    private void OnRarityChanged(ERarity oldRarity, ERarity newRarity)
    {
        if (this._objectsToEnable.ContainsKey(newRarity))
        {
            foreach (MonoBehaviour monoBehaviour in this._objectsToEnable[newRarity])
            {
                if (monoBehaviour != null)
                {
                    monoBehaviour.enabled = true;
                }
            }
        }
        // Disabling runs after enabling, so a behaviour listed under both for the same rarity ends
        // up disabled. Null or destroyed entries are skipped in both loops.
        if (this._objectsToDisable.ContainsKey(newRarity))
        {
            foreach (MonoBehaviour monoBehaviour2 in this._objectsToDisable[newRarity])
            {
                if (monoBehaviour2 != null)
                {
                    monoBehaviour2.enabled = false;
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (this._linkedWeapon != null)
        {
            this._linkedWeapon.OnRarityChanged -= this.OnRarityChanged;
        }
    }
}
