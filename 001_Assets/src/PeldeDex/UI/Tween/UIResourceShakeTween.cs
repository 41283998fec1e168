/*
 * Counts a displayed number toward a target in growing steps while shaking its RectTransform, then
 * lets the shake fade before reporting completion. StartTween sets the target and calls
 * ContinueChange, which does one step and chains itself through that step's shake completion.
 * _currentChanges is the shared intensity. It rises by one per counting step, up to
 * _changesForMaxIntensity, and falls by one per step once the target is reached. Step size, shake
 * strength, vibrato, randomness and step duration all scale with it.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Shakes a UI Window and changes resource amounts on it
/// </summary>
public class UIResourceShakeTween : MonoBehaviour
{
	[SerializeField] private float _maxTimeBetweenUpdates = 0.1f;
	[SerializeField] private float _minTimeBetweenUpdates = 0.02f;
	[SerializeField] private int _changesForMaxIntensity = 100;
	[SerializeField] private int _amountAtMinIntensity = 1;
	[SerializeField] private int _amountAtMaxIntensity = 5;
	
	[Header("Shake")]
	[SerializeField] private float _strength = 5;
	[SerializeField] private int _vibrato = 100;
	[SerializeField] private float _randomness = 90;
	
	[SerializeField] private RectTransform _shakeTarget;
	
	[SerializeField] private TMP_Text _amountText;
	
	[SerializeField] private bool _unscaledTime;

	public delegate void OnTweenCompleteEvent();
	
	public OnTweenCompleteEvent OnTweenComplete;
	
	private Sequence _shakeSequence;

	private int _targetAmount;
	private int _currentAmount;

	private int _currentChanges;
	
	private void OnDestroy()
	{
		StopTween();
	}

	/// <summary>
	/// Calling again mid-run keeps the current intensity and heads for the new target.
	/// </summary>
	public void StartTween(int targetAmount)
	{
		_targetAmount = targetAmount;
		
		if (_shakeTarget == null)
			_shakeTarget = transform as RectTransform;

		ContinueChange();
	}
	
	private void ContinueChange()
	{
		// Guards the divisions below; a non-positive setting makes the call do nothing.
		if (_changesForMaxIntensity <= 0)
			return;
		
		if (_shakeSequence != null)
		{
			_shakeSequence.Kill();
			_shakeSequence = null;
		}
		
		_shakeSequence = DOTween.Sequence();
		_shakeSequence.SetUpdate(_unscaledTime);
		
		if(_currentAmount != _targetAmount)
		{
			if (_currentChanges < _changesForMaxIntensity)
				_currentChanges++;

			// Integer step size. With min 1, max 5, 100 changes for max and 50 so far, 1 + 4 × 50
			// / 100 = 3. The next lines never step past the target.
			var roundedAmount = _amountAtMinIntensity + ((_amountAtMaxIntensity - _amountAtMinIntensity) * _currentChanges / _changesForMaxIntensity);
			if (_currentAmount < _targetAmount)
				_currentAmount += Mathf.Min(_targetAmount - _currentAmount, roundedAmount);
			else
				_currentAmount -= Mathf.Min(_currentAmount-_targetAmount, roundedAmount);
			
			SetAmount(_currentAmount);
			_shakeSequence.onComplete += ContinueChange;
		}
		else if (_currentChanges > 0)
		{
			// Once the target is reached, each further step lowers intensity until Complete runs.
			_currentChanges --;
			_shakeSequence.onComplete += ContinueChange;
		}
		else
		{
			Complete();
			return;
		}
			
		// Higher intensity means shorter steps. With limits 0.02 and 0.1 s and 50 of 100 changes,
		// 0.02 + 50 × 0.08 / 100 = 0.06 s.
		var duration = _minTimeBetweenUpdates  + ((_changesForMaxIntensity - _currentChanges) * (_maxTimeBetweenUpdates - _minTimeBetweenUpdates) / _changesForMaxIntensity);
		
		var strength = (_strength / _changesForMaxIntensity) * _currentChanges;
		var vibrato = (int) (((float) _vibrato / _changesForMaxIntensity) * _currentChanges);
		var randomness = (_randomness / _changesForMaxIntensity) * _currentChanges;
				
		_shakeSequence.Append(_shakeTarget.DOShakePosition(duration, strength, vibrato, randomness, false, false));
	}

	private void Complete()
	{
		_shakeSequence.Kill();
		_shakeSequence = null;
		// Keeps _currentAmount, so the next StartTween counts from the last shown number.
		_currentChanges = 0;
		OnTweenComplete?.Invoke();
	}

	public bool IsTweening()
	{
		return _shakeSequence != null;
	}

	public void StopTween()
	{
		if (_shakeSequence != null && !GameState.IsInShutdown)
		{
			_shakeSequence.Kill();
			_shakeSequence = null;
		}
	}

	/// <summary>
	/// ContinueChange starts from _currentAmount, so this also jumps the display without animation.
	/// </summary>
	public void SetAmount(int amount)
	{
		_amountText.text = amount.ToString();
		_currentAmount = amount;
	}
}
