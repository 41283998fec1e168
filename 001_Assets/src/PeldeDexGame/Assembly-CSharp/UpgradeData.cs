/*
 * Serializable value holding one upgrade amount, readable only through Amount.
 */
using System;
using UnityEngine;

[Serializable]
public struct UpgradeData
{
    public UpgradeData(float amount)
    {
        this._amount = amount;
    }

    public float Amount
    {
        get
        {
            return this._amount;
        }
    }

    [SerializeField]
    private float _amount;
}
