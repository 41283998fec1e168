/*
 * Keeps a UI Image showing the icon for one input action, using the keyboard and gamepad bindings
 * chosen in the inspector. Start gets the shared InputDistributor, subscribes to its rebind and
 * control-change events and draws once, and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class InputIconImage : MonoBehaviour
{
	[SerializeField]
	private InputActionReference _inputActionRef;

	[SerializeField]
	[InputBindingDropdown("_inputActionRef")]
	private string _selectedBindingKeyboard = "";

	[SerializeField]
	[InputBindingDropdown("_inputActionRef")]
	private string _selectedBindingGamepad = "";

	private Image _connectedImage;

	private InputDistributor _inputDistributor;

	private void Awake()
	{
		_connectedImage = GetComponent<Image>();
	}

	private void Start()
	{
		_inputDistributor = InputDistributor.Instance;
		if (_inputDistributor != null)
		{
			if (_inputDistributor.HideControllerButtons)
			{
				// Destroy only takes effect at the end of the frame, so the subscriptions below
				// still run and OnDestroy removes them.
				Object.Destroy(base.gameObject);
			}
			_inputDistributor.OnRebindPerformed += ShowRebind;
			_inputDistributor.OnControlsChanged += ShowRebind;
			ShowRebind();
		}
	}

	private void OnDestroy()
	{
		if (_inputDistributor != null)
		{
			_inputDistributor.OnRebindPerformed -= ShowRebind;
			_inputDistributor.OnControlsChanged -= ShowRebind;
		}
	}

	private void ShowRebind()
	{
		_connectedImage.sprite = _inputDistributor.ControlIcons.GetSpriteForActiveInput(_inputActionRef.action, _selectedBindingKeyboard, _selectedBindingGamepad);
	}

	/// <summary>
	/// The scheme argument is ignored; this overload only lets the same refresh be subscribed to an
	/// event that passes an EControlScheme.
	/// </summary>
	private void ShowRebind(EControlScheme newScheme)
	{
		ShowRebind();
	}
}
