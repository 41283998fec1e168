/*
 * Plays a chain of Z-axis local rotations, each with optional random variance, as one DOTween
 * sequence. The sequence starts on enable when _playOnEnable is set. On disable or destroy,
 * StopTween restores the rotation StartTween recorded.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component for rotating UI elements with a tween
/// </summary>
public class UIRotateTween : MonoBehaviour, ITween
{
	[SerializeField] private List<RotationData> _rotations = new List<RotationData>();

	[SerializeField] private Transform _rotationTarget;
	[SerializeField] private bool _playOnEnable = true;
	[SerializeField] private bool _unscaledTime;

	private Sequence _rotateSequence;

	private Quaternion _initialRotation = Quaternion.identity;

	public void OnEnable()
	{
		if (_playOnEnable)
			StartTween();
	}
	
	public void OnDisable()
	{
		StopTween();
	}

	private void OnDestroy()
	{
		StopTween();
	}

	public void StartTween()
	{
		// A finished, auto-killed sequence is no longer active, so it gets rebuilt. The field
		// stays set, though, so IsTweening reports true until StopTween.
		if (_rotateSequence != null && _rotateSequence.IsActive())
			return;
		
		if (_rotationTarget == null)
			_rotationTarget = transform;
	
		_initialRotation = _rotationTarget.localRotation;
		_rotateSequence = DOTween.Sequence();
		_rotateSequence.SetUpdate(_unscaledTime);
		
		foreach (RotationData rotation in _rotations)
		{
			float amount = rotation.RotationAmount;
			
			// Drawn on each start: amount 10 with variance 5 lands between 5 and 15 degrees.
			if (rotation.RotationVariance != 0)
				amount += UnityEngine.Random.Range(-rotation.RotationVariance, rotation.RotationVariance);
			
			_rotateSequence.Append(_rotationTarget.DOLocalRotate(new Vector3(0f, 0f, amount), rotation.RotationDuration, rotation.RotateMode).SetEase(rotation.Ease));
		}
	}

	public bool IsTweening()
	{
		return _rotateSequence != null;
	}

	public void StopTween()
	{
		if (_rotateSequence != null && !GameState.IsInShutdown)
		{
			_rotateSequence.Kill();
			_rotationTarget.localRotation = _initialRotation;;
			_rotateSequence = null;
		}
	}
}
