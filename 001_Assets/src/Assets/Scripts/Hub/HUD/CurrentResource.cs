/*
 * Shows the amount of one resource in the HUD. Awake finds the tracked stat for the drop type,
 * with all three currency sizes sharing the "Currency" stat. It seeds the shake tween with the
 * current value and forwards each later change to the tween.
 */
using TMPro;
using Peldedex.Achievements;
using UnityEngine;

public class CurrentResource : MonoBehaviour
{
	[SerializeField] private UIResourceShakeTween _shakeTween;
	[SerializeField] private TMP_Text _recourseAmountText;
	[SerializeField] private EDropType _linkedDropType;

	private TrackedStat _metaStat;

	private void Awake()
	{
		if (Stats.Instance.TryGetStat(GetDropKey(), out _metaStat))
		{
			_metaStat.OnStatChanged += UpdateText;
		}
		
		// If no stat is found, the tween is never seeded and no changes arrive.
		if (_metaStat != null) _shakeTween.SetAmount(_metaStat.ValueReached);
	}

	private void OnDestroy()
	{
		if (_metaStat != null) _metaStat.OnStatChanged -= UpdateText;
	}

	private void UpdateText(int newValue)
	{
		_shakeTween.StartTween(newValue);
	}

	private string GetDropKey()
	{
		return _linkedDropType switch
		{
			EDropType.CurrencySmall => "Currency",
			EDropType.CurrencyMedium => "Currency",
			EDropType.CurrencyLarge => "Currency",
			EDropType.BassExtract => "BassExtract",
			EDropType.RhythmPowder => "RhythmPowder",
			EDropType.ScreamEssence => "ScreamEssence",
			EDropType.ShreddingOil => "ShreddingOil",
			_ => string.Empty,
		};
	}
}
