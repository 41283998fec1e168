/*
 * Shows an order entry: an arrived icon once time is up, otherwise a waiting icon with a mm:ss
 * timer; the object is activated in both cases.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class HubOrder : MonoBehaviour
{
	[SerializeField] private TMP_Text _timerText;
	[SerializeField] private Image _iconSprite;
	[SerializeField] private Sprite _waitingIcon;
	[SerializeField] private Sprite _arrivedIcon;

	public void Initialize(float timeLeft)
	{
		if (timeLeft <= 0)
		{
			_timerText.gameObject.SetActive(false);
			_iconSprite.sprite = _arrivedIcon;
		}
		else
		{
			TimeSpan time = TimeSpan.FromSeconds(timeLeft);
			// Only the minutes and seconds parts are shown, so 125.4 s reads 02:05.
			_timerText.text = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
			_timerText.gameObject.SetActive(true);
			_iconSprite.sprite = _waitingIcon;
		}

		this.gameObject.SetActive(true);
	}
}
