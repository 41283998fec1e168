using UnityEngine;

/// <summary>
/// Projectile that is lobbed towards its target: its visual rises and falls along an arch over the distance between
/// its launch position and its target. Once it covers that distance, the arch is completed and it is destroyed.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class ArchingProjectile : Projectile
{
	public delegate void OnArchCompletedEvent();

	public OnArchCompletedEvent OnArchCompleted;

	[Header("Arch parameters")]
	[SerializeField, Tooltip("The visual lifted along the arch, the projectile itself stays on the ground")]
	protected Transform _archingVisual;

	[SerializeField]
	protected float _archHeight = 2f;

	protected Vector2 _archStart;
	protected float _archDistance;

	private const float HEIGHT_MULTIPLIER = 4f;

	public override void Launch()
	{
		base.Launch();

		_archStart = transform.position;
		Vector2 archEnd = _target != null ? (Vector2)_target.position : _givenTargetPosition;
		_archDistance = Vector2.Distance(_archStart, archEnd);
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();

		if (!_launched)
		{
			return;
		}

		float progress = _archDistance > 0f ? Mathf.Clamp01(Vector2.Distance(_archStart, transform.position) / _archDistance) : 1f;

		if (_archingVisual != null)
		{
			// Parabola peaking at the middle of the arch
			_archingVisual.position = transform.position + Vector3.up * (HEIGHT_MULTIPLIER * _archHeight * progress * (1f - progress));
		}

		if (progress >= 1f)
		{
			OnArchCompleted?.Invoke();
			_manuallyInitialized.SoftDestroy();
		}
	}

	public override void SoftDestroy()
	{
		base.SoftDestroy();

		_archDistance = 0f;

		if (_archingVisual != null)
		{
			_archingVisual.localPosition = Vector3.zero;
		}
	}
}
