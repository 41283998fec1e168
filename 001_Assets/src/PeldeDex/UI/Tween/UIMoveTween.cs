/*
 * Plays a chain of local moves on a RectTransform as one DOTween sequence and reports when the
 * chain finishes. StartTween records the start position and builds the sequence. OnComplete clears
 * the sequence and leaves the element where it ended. StopTween clears it and snaps the element
 * back to the recorded position.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Moves a UI Menu Window to a location with a Tween
/// </summary>
public class UIMoveTween : MonoBehaviour, ITween
{
	[SerializeField] private List<MoveData> _moves = new List<MoveData>();
	[SerializeField] private RectTransform _moveTarget;
	[SerializeField] private bool _playOnEnable;
	[SerializeField] private bool _unscaledTime;

	private Sequence _moveSequence;

	public delegate void OnTweenCompleteEvent();
	
	public OnTweenCompleteEvent OnTweenComplete;
	
	[SerializeField] private bool _stopOnDisable = true;

	private Vector3 _initialPosition = Vector3.zero;
	
	private void OnEnable()
	{
		if (_playOnEnable)
			StartTween();
	}

	private void OnDisable()
	{
		if (_stopOnDisable)
			StopTween();
	}

	private void OnDestroy()
	{
		StopTween();
	}

	public void StartTween()
	{
		if (_moveSequence != null && _moveSequence.IsActive())
			return;

		if (_moveTarget == null)
			_moveTarget = transform as RectTransform;
		
		_initialPosition = _moveTarget.localPosition;
		_moveSequence = DOTween.Sequence();
		_moveSequence.SetUpdate(_unscaledTime);
		
		foreach (MoveData moveData in _moves)
		{
			 // Each offset is added to the position read here, before any step runs. So every step
			 // moves to the start plus its own offset, not to the previous step plus that offset.
			 _moveSequence.Append(_moveTarget.DOLocalMove(_moveTarget.localPosition + moveData.MoveDifferenceAmount, moveData.MoveDuration).SetEase(moveData.Ease));
		}
		
		_moveSequence.onComplete += OnComplete;
	}

	private void OnComplete()
	{
		// Cleared before the callback so a listener can start the tween again.
		_moveSequence.Kill();
		_moveSequence = null;
		OnTweenComplete?.Invoke();
	}

	public bool IsTweening()
	{
		return _moveSequence != null;
	}

	public void StopTween()
	{
		if (_moveSequence != null && !GameState.IsInShutdown)
		{
			_moveSequence.Kill();
			_moveTarget.localPosition = _initialPosition;
			_moveSequence = null;
		}
	}
}
