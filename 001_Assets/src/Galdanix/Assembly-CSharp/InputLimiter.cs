/*
 * While windows of the attached stack are open, this replaces the input distributor's active input
 * types with the configured set, and it restores the saved set when the last window closes.
 */
using Peldedex.UI;
using UnityEngine;

[RequireComponent(typeof(UIWindowStack))]
public class InputLimiter : MonoBehaviour
{
	[SerializeField]
	private EInputType _inputTypesToSet;

	private UIWindowStack _linkedStack;

	private EInputType _previousInputTypes;

	private void Awake()
	{
		_linkedStack = GetComponent<UIWindowStack>();
		_linkedStack.OnLastWindowClosed += LastWindowClosed;
		_linkedStack.OnWindowOpened += OnWindowOpened;
	}

	private void OnDestroy()
	{
		_linkedStack.OnLastWindowClosed -= LastWindowClosed;
		_linkedStack.OnWindowOpened -= OnWindowOpened;
	}

	private void OnWindowOpened(UIWindow window)
	{
		// Unsubscribing on the first open stops later windows on the same stack from overwriting
		// the saved set with the limited one; LastWindowClosed subscribes again.
		_linkedStack.OnWindowOpened -= OnWindowOpened;
		_previousInputTypes = InputDistributor.Instance.GetInputs();
		InputDistributor.Instance.SetInputs(_inputTypesToSet);
	}

	private void LastWindowClosed(UIWindow window)
	{
		InputDistributor.Instance.SetInputs(_previousInputTypes);
		_linkedStack.OnWindowOpened += OnWindowOpened;
	}
}
