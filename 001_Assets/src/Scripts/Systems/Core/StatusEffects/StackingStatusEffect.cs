/// <summary>
/// Status effect with a stack count. The setter stores the raw value and notifies listeners, and
/// subclasses clamp afterwards.
/// </summary>
public class StackingStatusEffect : StatusEffect
{
    // Local variables
    protected int _stackAmount = 0;

    // Events
    public OnStatusChangedEvent OnStacksChanged;

    // Get Stack amount
    public virtual int GetStackAmount()
    {
        return _stackAmount;
    }

    // Sets the amount of stacks of this effect
    public virtual void SetStackAmount(int value)
    {
        _stackAmount = value;
        OnStacksChanged?.Invoke();
    }
}
