/*
 * Shows the hero's health as a slider fill and an optional "current / max" text. PreGameStart
 * links the hero's Health and stats and redraws. It runs at Start when a hero exists and again on
 * every pre-start event, so it removes its handlers before adding them. Damage, healing and
 * max-health stat changes all lead to the parameterless HealthChanged.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class PlayerHealthBar : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI _healthText;

	private Health _linkedHealth;

	private Slider _healthBar;

	private void Start()
	{
		_healthBar = GetComponent<Slider>();
		if (GameDataTouchpoint.Instance != null)
		{
			GameDataTouchpoint.Instance.OnPreStartGame += PreGameStart;
		}
		if (Hero.Instance != null)
		{
			PreGameStart();
		}
	}

	private void OnDestroy()
	{
		if (_linkedHealth != null)
		{
			_linkedHealth.OnDamaged -= HealthChanged;
			_linkedHealth.OnHealed -= HealthChanged;
		}
		if (GameDataTouchpoint.Instance != null)
		{
			GameDataTouchpoint.Instance.OnPreStartGame -= PreGameStart;
		}
		if (Hero.Instance != null)
		{
			Hero.Instance.PlayerStats.OnStatChanged -= OnStatChanged;
		}
	}

	private void PreGameStart()
	{
		if (Hero.Instance != null)
		{
			_linkedHealth = Hero.Instance.HeroHealth;
		}
		if (_linkedHealth != null)
		{
			// Removing before adding keeps a single handler of each kind when PreGameStart runs
			// more than once.
			_linkedHealth.OnDamaged -= HealthChanged;
			_linkedHealth.OnHealed -= HealthChanged;
			_linkedHealth.OnDamaged += HealthChanged;
			_linkedHealth.OnHealed += HealthChanged;
		}
		Hero.Instance.PlayerStats.OnStatChanged -= OnStatChanged;
		Hero.Instance.PlayerStats.OnStatChanged += OnStatChanged;
		HealthChanged();
	}

	private void OnStatChanged(ECharacterStatType type)
	{
		if (type == ECharacterStatType.MaxHealth)
		{
			HealthChanged();
		}
	}

	private void HealthChanged()
	{
		// A maximum of zero skips the redraw, which avoids dividing by zero.
		if (_linkedHealth.MaxHealth != 0f)
		{
			_healthBar.value = _linkedHealth.CurrentHealth / _linkedHealth.MaxHealth;
			if (_healthText != null)
			{
				// Clamping keeps the text within 0 and the maximum, e.g. -5 health shows 0.
				float shownHealth = Mathf.Clamp(_linkedHealth.CurrentHealth, 0f, _linkedHealth.MaxHealth);
				// Health strictly between 0 and 1 is shown as 1, so a small remainder does not
				// round down to 0; e.g. 0.3 shows "1 / 100".
				if (shownHealth < 1f && shownHealth > 0f)
				{
					shownHealth = 1f;
				}
				_healthText.SetText(Mathf.RoundToInt(shownHealth).ToString() + " / " + Mathf.RoundToInt(_linkedHealth.MaxHealth));
			}
		}
	}

	/// <summary>
	/// These overloads match the event signatures; their arguments are not used.
	/// </summary>
	private void HealthChanged(float a)
	{
		HealthChanged();
	}

	private void HealthChanged(float amount, bool crit, EStatusType status, GameObject a)
	{
		HealthChanged();
	}
}
