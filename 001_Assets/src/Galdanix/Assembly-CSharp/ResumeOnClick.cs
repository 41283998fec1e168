/*
 * Resumes the game through the pace controller when the attached button is pressed; if no
 * controller instance exists, nothing happens.
 */
using Peldedex.UI;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class ResumeOnClick : MonoBehaviour
{
	private UIButton _linkedButton;

	private void Awake()
	{
		_linkedButton = GetComponent<UIButton>();
		_linkedButton.OnPressed.AddListener(OnPressed);
	}

	private void OnDestroy()
	{
		if (_linkedButton != null)
		{
			_linkedButton.OnPressed.RemoveListener(OnPressed);
		}
	}

	public void OnPressed()
	{
		if (PaceController.Instance != null)
		{
			PaceController.Instance.ResumeGame();
		}
	}
}
