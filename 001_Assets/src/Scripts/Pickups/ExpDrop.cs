/*
 * Experience pickup built on IntDrop. It takes its sprite and particle material from the first
 * configured amount range that contains its value, turns shiny when fed extra experience, and can
 * be magnetized toward a target, speeding up each physics step. The camera movement modifier is
 * cached in Start or, failing that, in EarlyInitialize, and magnet movement waits until one of
 * them has succeeded.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class ExpDrop : IntDrop
{
	[Header("Visual")]
	[SerializeField] SpriteRenderer _renderer;

	[Space]
	[SerializeField] ParticleSystemRenderer _particleRenderer;

	[Header("Shiny Visuals")]
	[SerializeField] Sprite _shinySprite;
	[SerializeField] Material _shinyMaterial;

	[Header("Magnetize")]
	[SerializeField] float _startingSpeed = 10;
	[SerializeField] float _maxSpeed = 20;
	[SerializeField] float _acceleration = 1;

	/// <summary>
	/// Only the first ActivateMove call sets this; PrepareForUsage and SoftDestroy clear it so a
	/// reused drop starts unmagnetized.
	/// </summary>
	Transform _targetTransform;

	Vector2 _perspectiveSpeedModifier;
	float _currentSpeed = 10;

	public bool IsOnScreen => _renderer != null && _renderer.isVisible;

	[SerializeField] Dictionary<ExpRange, ExpVisuals> _visuals = new Dictionary<ExpRange, ExpVisuals>();

	Rigidbody2D _rigidbody;
	bool _initialized;

	void Start()
	{
		_rigidbody = GetComponent<Rigidbody2D>();

		if (MainCamera.Instance != null)
		{
			_perspectiveSpeedModifier = MainCamera.Instance.MovementModifier;
			_initialized = true;
		}
	}

	public void ActivateMove(Transform target)
	{
		if (_targetTransform == null)
		{
			_targetTransform = target;
			_currentSpeed = _startingSpeed;
		}
	}

	void FixedUpdate()
	{
		if (_targetTransform != null && _initialized)
		{
			Vector2 dir = (_targetTransform.position - transform.position).normalized;
			Vector2 newPos =
					(Vector2)transform.position + (_currentSpeed * Time.fixedDeltaTime * _perspectiveSpeedModifier * dir);

			// The check runs before adding, so speed can pass _maxSpeed by one step: at 19.99,
			// with acceleration 1 and a 0.02 s step, it ends at 20.01.
			if (_currentSpeed <= _maxSpeed)
			{
				_currentSpeed += _acceleration * Time.fixedDeltaTime;
			}

			_rigidbody.MovePosition(newPos);
		}
	}

	public void FeedOtherEXP(int value)
	{
		if (_renderer.sprite != _shinySprite)
		{
			_renderer.sprite = _shinySprite;

			if (_particleRenderer != null)
			{
				_particleRenderer.material = _shinyMaterial;
			}
		}

		_amount += value;
	}

	public override void PrepareForUsage()
	{
		_targetTransform = null;
	}

	public override void EarlyInitialize(InitializationContext context)
	{
		base.EarlyInitialize(context);

		if (!_initialized && MainCamera.Instance != null)
		{
			_perspectiveSpeedModifier = MainCamera.Instance.MovementModifier;
			_initialized = true;
		}

		// Runs after base.EarlyInitialize has set _amount from the context. If ranges overlap, the
		// match follows the dictionary's enumeration order.
		foreach (KeyValuePair<ExpRange, ExpVisuals> kv in _visuals)
		{
			if (kv.Key.IsInRange(_amount))
			{
				_renderer.sprite = kv.Value.Sprite;

				if (_particleRenderer != null)
				{
					_particleRenderer.material = kv.Value.Material;
				}

				break;
			}
		}
	}

	public override void SoftDestroy()
	{
		base.SoftDestroy();
		_targetTransform = null;
	}
}
