using System.Collections;
using DG.Tweening;
using Peldedex.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
///     Base of every window opened through a canvas' <see cref="UIWindowStack"/>, fades its canvas group in and out
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UIWindow : MonoBehaviour
{
	#region Parameters

	[SerializeField] private float _openDuration = 0.2f;
	[SerializeField] private float _closeDuration = 0.2f;

	private CanvasGroup _canvasGroup;
	private UIWindow _hiddenBy;

	public bool IsHidden => _hiddenBy != null;

	#endregion

	#region Static Functions

	public static void Open(AssetReferenceGameObject windowRef, bool hideActiveWindows = true)
	{
		Open(windowRef, null, null, ECanvasType.Main, hideActiveWindows);
	}

	public static void Open(AssetReferenceGameObject windowRef, UIWindowStack.WindowStackEvent openedCallback, ECanvasType canvasType, bool hideActiveWindows)
	{
		Open(windowRef, openedCallback, null, canvasType, hideActiveWindows);
	}

	public static void Open(AssetReferenceGameObject windowRef, UIWindowStack.WindowStackEvent openedCallback, UIWindowStack.WindowStackEvent beforeOpenedCallback = null, ECanvasType canvasType = ECanvasType.Main, bool hideActiveWindows = true)
	{
		UICanvas.GetCanvasWindowStack(canvasType).OpenWindow(windowRef, openedCallback, beforeOpenedCallback, canvasType, hideActiveWindows);
	}

	public static void Back(ECanvasType canvasType = ECanvasType.Main)
	{
		UICanvas.GetCanvasWindowStack(canvasType).CloseTopWindow();
	}

	#endregion

	#region Functions

	protected virtual void Awake()
	{
		_canvasGroup = GetComponent<CanvasGroup>();
		_canvasGroup.alpha = 0f;
		SetCanvasInteractable(false);
	}

	public IEnumerator OpenAnimation()
	{
		yield return _canvasGroup.DOFade(1f, _openDuration).SetUpdate(true).WaitForCompletion();
	}

	/// <summary>
	///     Closes the window when it is the top of its canvas' stack, for the window's own buttons
	/// </summary>
	public void Close()
	{
		UICanvas canvas = GetComponentInParent<UICanvas>();
		if (canvas != null)
		{
			canvas.WindowStack.TryBackIfTopWindow(this);
		}
	}

	public virtual void OpenComplete()
	{
		SetCanvasInteractable(!IsHidden);
	}

	public IEnumerator CloseAnimation()
	{
		SetCanvasInteractable(false);
		if (_closeDuration <= 0f)
		{
			_canvasGroup.alpha = 0f;
			yield break;
		}

		yield return _canvasGroup.DOFade(0f, _closeDuration).SetUpdate(true).WaitForCompletion();
	}

	public virtual void Hide(UIWindow by)
	{
		_hiddenBy = by;
		_canvasGroup.alpha = 0f;
		SetCanvasInteractable(false);
	}

	public virtual void Unhide(UIWindow by)
	{
		//only the window that hid this one may show it again
		if (_hiddenBy != by)
		{
			return;
		}

		_hiddenBy = null;
		_canvasGroup.alpha = 1f;
		SetCanvasInteractable(true);
	}

	protected virtual void SetCanvasInteractable(bool interactable)
	{
		_canvasGroup.interactable = interactable;
		_canvasGroup.blocksRaycasts = interactable;
	}

	#endregion
}

// imported by BuffSelectionOnInteract and DelayedBuffSelectionOnInteract, which use nothing of it: their addressable windows are the UIWindows above
namespace Peldedex.UI.AddressableWindow
{
}
