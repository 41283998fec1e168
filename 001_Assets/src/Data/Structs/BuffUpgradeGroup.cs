/// <summary>
/// Pairs a buff applier with a stat upgrade, both held as interfaces.
/// </summary>
[System.Serializable]
public struct BuffUpgradeGroup
{
    public IApplyBuffs Buff;

    public IUpgradeStats Upgrade;
}
