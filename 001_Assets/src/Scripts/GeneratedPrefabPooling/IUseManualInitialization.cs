/// <summary>
/// Lifecycle contract for pooled components: three initialization phases, preparation, soft
/// destroy, and an overridable priority that defaults to 0.
/// </summary>
public interface IUseManualInitialization
{
	public void EarlyInitialize(InitializationContext context);
	public void Initialize(InitializationContext context);
	public void LateInitialize(InitializationContext context);
	public void PrepareForUsage();
	public void SoftDestroy();

	public int GetPriority()
	{
		return 0;
	}
}
