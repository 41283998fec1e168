/*
 * Limits the base collector to the drop types listed in the inspector; an empty list collects
 * nothing.
 */
using FMODUnity;
using Peldedex;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerRemotePickupCollector : PlayerPickupCollector
{
    [Header("RemoteParameters")]
    [SerializeField]
    private List<EDropType> _targetDropTypes = new List<EDropType>();

    protected override IAmPickup CanCollectDrop(Collider2D collision)
    {
        IAmPickup pickup = base.CanCollectDrop(collision);
        if (pickup != null && _targetDropTypes.Contains(pickup.GetDropType()))
        {
            // Counted on every qualifying check, including repeated stay calls, before TryPickup
            // runs.
            StatisticsHelper.AddInt("SinkfistPickup", 1);
            return pickup;
        }

        return null;
    }
}
