/*
 * Rocks a UI element around Z while the pointer hovers it. Pointer enter swings it to
 * +_maxRotation over half an interval, then starts an endless sequence that swings to
 * -_maxRotation and back, each leg one full interval. Pointer exit kills the sequence and eases
 * rotation back to zero.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIWobbleTween : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField] private float _maxRotation = 2f;
	[SerializeField] private float _intervalDuration = 1.5f;
	[SerializeField] private float _returnDuration = 0.1f;

	private Sequence _loopSequence;

	public void OnPointerEnter(PointerEventData eventData)
	{
		StartWobble();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		StopWobble();
	}

	private void OnDestroy()
	{
		if (_loopSequence != null)
			_loopSequence.Kill();
	}

	private void StartWobble()
	{
		// Starts a loop of rotation tweens on Hover
		if (_loopSequence.IsActive()) return;
		
		// The guard above also passes when no sequence exists yet or after the exit kill, so each
		// new hover restarts the swing.
		_loopSequence = DOTween.Sequence();
		_loopSequence.Append(transform.DOLocalRotate(new Vector3(0f, 0f, _maxRotation), _intervalDuration * 0.5f)
			.OnComplete(StartLoopingWobble));
	}

	private void StopWobble()
	{
		if (_loopSequence != null)
			_loopSequence.Kill();
		
		ReturnToOriginalPosition();
	}

	private void StartLoopingWobble()
	{
		_loopSequence = DOTween.Sequence();
		_loopSequence.Append(transform.DOLocalRotate(new Vector3(0f, 0f, -_maxRotation),
			_intervalDuration));
		_loopSequence.Append(transform.DOLocalRotate(new Vector3(0f, 0f, _maxRotation),
			_intervalDuration));
		// Auto-kill is off, so the finished sequence survives and its own completion restarts it,
		// looping until killed.
		_loopSequence.SetAutoKill(false);
		_loopSequence.OnComplete(() => _loopSequence.Restart());
	}

	/// <summary>
	/// The return tween is not stored, so nothing here stops it early.
	/// </summary>
	private void ReturnToOriginalPosition()
	{
		// Return to the original position on Hover Exit
		transform.DOLocalRotate(Vector3.zero, _returnDuration);
	}
}
