/*
 * Hides this HUD object while the game is paused and shows it again on resume, by subscribing to
 * the pace controller's pause and resume events in Start and removing those handlers in OnDestroy.
 */
using UnityEngine;

public class HUD : MonoBehaviour
{
	private void Start()
	{
		if (PaceController.Instance != null)
		{
			PaceController.Instance.OnPause += OnPause;
			PaceController.Instance.OnResume += OnResume;
		}
	}

	private void OnResume()
	{
		base.gameObject.SetActive(value: true);
	}

	private void OnPause()
	{
		base.gameObject.SetActive(value: false);
	}

	private void OnDestroy()
	{
		if (PaceController.Instance != null)
		{
			PaceController.Instance.OnPause -= OnPause;
			PaceController.Instance.OnResume -= OnResume;
		}
	}
}
