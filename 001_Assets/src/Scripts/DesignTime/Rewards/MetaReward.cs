/*
 * Grants _amountToUnlock of the chosen meta drop type to the hero through
 * HeroXPController.ChangeMeta.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptable Objects/Reward/Meta Reward")]
public class MetaReward : Reward
{
    [SerializeField]
    private EDropType _metaItem = EDropType.BassExtract;

    public override void Unlock()
    {
        Hero.Instance.HeroXPController.ChangeMeta(_metaItem, _amountToUnlock);
    }
}
