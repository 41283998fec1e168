/// <summary>
/// Base for status effects. ActivateEffect raises OnActivated and counts the application in the run
/// stats under "ApplicationStatus" plus the status type's number, storing 1 the first time and
/// adding 1 on each later activation. Tick subtracts the given amount from the remaining duration,
/// raises OnTick and returns true once the duration reaches zero or below. DeactivateEffect raises
/// OnDeactivated. PERCENT_MODIFICATION turns percent values from data into fractions, e.g. 20 into
/// 0.2.
/// </summary>
public class StatusEffect
{
    // Delegates
    public delegate void OnStatusChangedEvent();

    // Events
    public OnStatusChangedEvent OnActivated;
    public OnStatusChangedEvent OnDeactivated;
    public OnStatusChangedEvent OnTick;

    // Local variables
    public EStatusType StatusType;

    protected BeatSecondVariable _statusDuration;
    public BeatSecondVariable StatusRemainingDuration;
    protected const float PERCENT_MODIFICATION = 0.01f;

    protected RunStatTracker _runStatTracker = null;

    public virtual string DamageDealtKey()
    {
        return "StatusDamage" + (int)StatusType;
    }

    public virtual string ApplicationKey()
    {
        return "ApplicationStatus" + (int)StatusType;
    }

    public virtual float DamageToApply(Health target)
    {
        return 0f;
    }

    public virtual void ActivateTickEffect(Health target)
    {
        // Overwrite for specific functionality. Ticks the tick effect
    }

    public virtual void ActivateEffect(Health target)
    {
        //Gets invoked on any derived class.
        OnActivated?.Invoke();
        if (_runStatTracker == null)
        {
            _runStatTracker = GameDataTouchpoint.Instance.RunStats;
        }
        float amount = 1f;
        if (_runStatTracker.TryGetFloat(ApplicationKey(), out float value))
        {
            amount += value;
        }
        _runStatTracker.SetFloat(ApplicationKey(), amount);
    }

    public virtual void DeactivateEffect(Health target)
    {
        // Overwrite for specific functionality
        OnDeactivated?.Invoke();
    }

    public virtual bool Tick(BeatSecondVariable amount)
    {
        StatusRemainingDuration -= amount;
        OnTick?.Invoke();
        return (StatusRemainingDuration <= 0f);
    }
}
