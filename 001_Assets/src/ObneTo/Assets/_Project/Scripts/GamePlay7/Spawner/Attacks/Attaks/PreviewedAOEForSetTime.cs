using UnityEngine;

public class PreviewedAOEForSetTime : PreviewedAOE
{
	[SerializeField] protected BeatSecondVariable _forcedLifeTime = new BeatSecondVariable(1, false);

	public override void Initialize(InitializationContext context)
	{
		base.Initialize(context);
		_lifeTime = _forcedLifeTime.GetSeconds();
	}
}
