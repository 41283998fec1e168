/// <summary>
/// Pickup that also carries an integer value.
/// </summary>
public interface IIntPickup : IAmPickup
{
    int GetPickupValue();
}
