using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Zone that keeps track of every damageable target inside its trigger and updates each of them every frame.
/// What happens to the targets is up to the derived auras.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class Aura : Damage
{
    protected List<Tuple<Collider2D, IDamageable>> _targetsInAura = new List<Tuple<Collider2D, IDamageable>>();

    /// <summary>
    /// Updates every target inside the aura. Auras stay as long as their owner does, so they have no lifetime.
    /// </summary>
    protected override void Update()
    {
        for (int i = _targetsInAura.Count - 1; i >= 0; i--)
        {
            Collider2D targetCollider = _targetsInAura[i].Item1;

            if (targetCollider == null || !targetCollider.enabled || !targetCollider.gameObject.activeInHierarchy)
            {
                _targetsInAura.RemoveAt(i);
                continue;
            }

            DoUpdate(_targetsInAura[i].Item2, targetCollider);
        }
    }

    /// <summary>Called every frame for each target inside the aura.</summary>
    /// <param name="damageable">The target inside the aura.</param>
    /// <param name="collider">The collider of the target inside the aura.</param>
    protected virtual void DoUpdate(IDamageable damageable, Collider2D collider)
    {
    }

    public override void SoftDestroy()
    {
        base.SoftDestroy();

        _targetsInAura.Clear();
    }

    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        if (((_enemyLayer & (1 << collision.gameObject.layer)) != 0) && collision.TryGetComponent(out IDamageable damageable)
            && _targetsInAura.FindIndex(target => target.Item1 == collision) < 0)
        {
            _targetsInAura.Add(new Tuple<Collider2D, IDamageable>(collision, damageable));
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D collision)
    {
        int indexInList = _targetsInAura.FindIndex(target => target.Item1 == collision);
        if (indexInList >= 0)
        {
            _targetsInAura.RemoveAt(indexInList);
        }
    }
}
