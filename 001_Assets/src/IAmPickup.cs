/// <summary>
/// Contract for a pickup: its drop type, a pickup attempt that reports success, and cleanup.
/// </summary>
public interface IAmPickup
{
    EDropType GetDropType();
    bool TryPickup();
    void Cleanup();
}
