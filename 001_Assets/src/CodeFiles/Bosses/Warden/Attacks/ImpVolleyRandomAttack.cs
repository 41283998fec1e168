/*
 * Caps an inherited volley at a shot count read from buffed stats at attack start, ending the
 * attack when the count runs out.
 */
using UnityEngine;

public class ImpVolleyRandomAttack : HarpVolleyRandomAttack
{
    private int _amountOfShots = 1;

    public override void StartAttack(Transform target, int difficulty = 0)
    {
        base.StartAttack(target, 0);
        _amountOfShots = Mathf.FloorToInt(_stats.GetBuffedStat(EWeaponStatType.ProjectileCount).GetAmount());
    }

    protected override void SpawnProjectile()
    {
        // With a count of 2, two calls fire and the third ends the attack; a count of zero ends it
        // at once.
        if (_amountOfShots <= 0)
        {
            TryCancel();
            OnAttackComplete?.Invoke();
            return;
        }

        base.SpawnProjectile();
        _amountOfShots--;
    }
}
