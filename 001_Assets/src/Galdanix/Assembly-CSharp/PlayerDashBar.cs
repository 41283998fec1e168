/*
 * Drives a slider showing the hero's dash charge, plus one separator for each available dash.
 * PreGameStart links the hero's movement and stats, either at Start or, during the pre-game phase,
 * when the pre-start event fires. After that, Update fills the bar until it is full, each dash
 * drops the bar and restarts the fill, and changes to the dash-count stat refresh the separators.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class PlayerDashBar : MonoBehaviour
{
	[SerializeField]
	private List<GameObject> _separators = new List<GameObject>();

	private HeroMovement _linkedMovement;

	private PlayerCharacterStats _linkedStats;

	/// <summary>
	/// Starts true so the first Update frames bring the bar up to the current charge.
	/// </summary>
	private bool _isRecharging = true;

	private Slider _dashBar;

	private void Start()
	{
		_dashBar = GetComponent<Slider>();
		// During the pre-game phase the hero is linked only once the pre-start event fires;
		// otherwise it is linked immediately.
		if (GameDataTouchpoint.Instance != null && GameDataTouchpoint.Instance.IsPreGame)
		{
			GameDataTouchpoint.Instance.OnPreStartGame += PreGameStart;
		}
		else
		{
			PreGameStart();
		}
	}

	private void Update()
	{
		if (_isRecharging && _linkedMovement != null && _linkedMovement.MaxDashAmount != 0)
		{
			// e.g. a current charge of 3 with a maximum of 3 gives 1, which stops the per-frame
			// update until the next dash.
			float fill = _linkedMovement.CurrentDashAmount / _linkedMovement.MaxDashAmount;
			_dashBar.value = fill;
			if (fill >= 1f)
			{
				_isRecharging = false;
			}
		}
	}

	private void OnDestroy()
	{
		if (_linkedMovement != null)
		{
			_linkedMovement.OnDashStarted -= OnDash;
		}
		if (_linkedStats != null)
		{
			_linkedStats.OnStatChanged -= OnStatChanged;
		}
		if (GameDataTouchpoint.Instance != null)
		{
			GameDataTouchpoint.Instance.OnPreStartGame -= PreGameStart;
		}
	}

	private void OnDash()
	{
		if (_linkedMovement.MaxDashAmount != 0)
		{
			// Shows the charge less one dash, e.g. 3 of 3 becomes 2/3 ≈ 0.67, and turns recharging
			// back on so Update continues the fill from the next frame.
			_dashBar.value = (_linkedMovement.CurrentDashAmount - 1f) / _linkedMovement.MaxDashAmount;
			_isRecharging = true;
		}
	}

	private void PreGameStart()
	{
		if (Hero.Instance != null)
		{
			_linkedMovement = Hero.Instance.HeroMovement;
			_linkedStats = Hero.Instance.PlayerStats;
		}
		_linkedStats.OnStatChanged += OnStatChanged;
		int dashes = (int)_linkedStats.GetBuffedStat(ECharacterStatType.DashCount).GetAmount();
		for (int i = 0; i < _separators.Count; i++)
		{
			// Separator i is shown only when i is below the dash count, e.g. 2 dashes show
			// separators 0 and 1 and hide all others.
			_separators[i].SetActive(i < dashes);
		}
		if (_linkedMovement != null)
		{
			_linkedMovement.OnDashStarted += OnDash;
		}
	}

	private void OnStatChanged(ECharacterStatType type)
	{
		if (type != ECharacterStatType.DashCount)
		{
			return;
		}
		int dashes = (int)_linkedStats.GetBuffedStat(ECharacterStatType.DashCount).GetAmount();
		for (int i = 0; i < _separators.Count; i++)
		{
			_separators[i].SetActive(i < dashes);
		}
		if (dashes == 0)
		{
			_dashBar.value = (_linkedMovement.CurrentDashAmount - 1f) / _linkedMovement.MaxDashAmount;
		}
	}
}
