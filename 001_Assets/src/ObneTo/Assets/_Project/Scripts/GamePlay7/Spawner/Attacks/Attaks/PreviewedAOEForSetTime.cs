/*
 * Replaces the lifetime with a fixed duration. It then kills the tween the base Initialize built
 * for the old lifetime and builds a new one, so the preview grows over the fixed time instead.
 */
using DG.Tweening;
using UnityEngine;

public class PreviewedAOEForSetTime : PreviewedAOE
{
	[SerializeField] protected BeatSecondVariable _forcedLifeTime = new BeatSecondVariable(1, false);

	public override void Initialize(InitializationContext context)
	{
		base.Initialize(context);
		_lifeTime = _forcedLifeTime.GetSeconds();
		// The base Initialize always leaves a sequence here, so Kill has a tween to stop.
		_scaleSequence.Kill();
		_scaleSequence = DOTween.Sequence();
		_scaleSequence.Append(_previewArea.transform.DOScale(_goalScale, (float)_lifeTime));
	}
}
