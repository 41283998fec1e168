/*
 * Plays a chain of scale tweens on a RectTransform as one DOTween sequence, optionally looped, and
 * reports completion through OnTweenComplete. StartTween builds a sequence only when none exists.
 * Completion or StopTween clears it, and StopTween also restores the scale recorded at start.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Component for scaling UI elements with a tween
/// </summary>
public class UIScaleTween : MonoBehaviour, ITween
{
	[SerializeField] private List<ScaleData> _scales = new List<ScaleData>();

	/// <summary>
	/// Used only when _loop is set; DOTween treats -1 as endless, and an endless sequence never
	/// completes.
	/// </summary>
	[SerializeField] private int _loopCount = 1;

	[SerializeField] private RectTransform _scaleTarget;


	[SerializeField] private bool _playOnEnable = false;
	[SerializeField] private bool _stopOnDisable = true;
	
	[SerializeField] private bool _useUnscaledTime = true;

	public delegate void OnTweenCompleteEvent();
	
	public OnTweenCompleteEvent OnTweenComplete;
	
	private Sequence _scaleSequence;

	private Vector3 _initialScale = Vector3.one;

	public void StopTween()
	{				
		if (_scaleSequence != null && _scaleTarget != null)
		{
			_scaleTarget.localScale = _initialScale;
			_scaleSequence.Kill();
			_scaleSequence = null;
		}
	}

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

	public bool IsTweening()
	{
		return _scaleSequence != null;
	}
	
	public void StartTween()
	{
		if (_scaleSequence == null)
			StartScale();
	}
	
	private void StartScale()
	{
		if (_scaleSequence != null)
			return;
		
		// Falls back to this object's RectTransform. Without one nothing is built and IsTweening
		// stays false.
		if (_scaleTarget == null)
		{
			_scaleTarget = GetComponent<RectTransform>();
			
			if (_scaleTarget == null)
				return;
		}
		
		_initialScale = _scaleTarget.localScale;
		_scaleSequence = DOTween.Sequence();
		_scaleSequence.SetUpdate(_useUnscaledTime);
		
		foreach (ScaleData scale in _scales)
		{
			Vector3 targetScale = scale.TargetScale;
			// One random factor scales the whole variance vector, so the axes shift together.
			// Variance (0.2, 0.2, 0) with factor -0.5 subtracts 0.1 from x and y.
			if (scale.ScaleVariance != Vector3.zero)
				targetScale += UnityEngine.Random.Range(-1f, 1f) * scale.ScaleVariance;
			
			_scaleSequence.Append(_scaleTarget.DOScale(targetScale, scale.ScaleDuration).SetEase(scale.Ease));
		}
		
		if (_loop)
			_scaleSequence.SetLoops(_loopCount);
		
		_scaleSequence.onComplete += OnComplete;
	}
	
	[SerializeField] private bool _loop;

	private void OnComplete()
	{
		// Cleared before the callback so listeners may start the tween again.
		_scaleSequence.Kill();
		_scaleSequence = null;
		OnTweenComplete?.Invoke();
	}

	private void OnDestroy()
	{
		// Unlike StopTween, destruction only kills the sequence and leaves the scale where it is.
		if (_scaleSequence != null && !GameState.IsInShutdown)
		{
			_scaleSequence.Kill();
		}
	}
}
