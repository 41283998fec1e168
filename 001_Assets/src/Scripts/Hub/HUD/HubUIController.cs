/*
 * Opens an NPC's interaction flow in the hub. OpenWindow ignores calls while a flow is under way
 * and asks the NPC for dialogue. It then either opens the interaction window directly or opens the
 * dialogue window, which receives OpenInteractableWindow as its continuation. Opening the
 * interaction window freezes the hero, steps the window stack back, waits for the main stack to
 * settle and then opens it. OpenedWindow clears the flag and unfreezes the hero.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Peldedex;
using Peldedex.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class HubUIController : MonoBehaviour
{
	[Header("Windows to open")]
	[SerializeField] private AssetReferenceGameObject _dialogueWindow;

	private HubDialogue _npcDialogue;
	private AssetReferenceGameObject _interactableWindow;
	private DialogueOption dialogueOption;

	private bool _isOpening;

	public void OpenWindow(HubDialogue npcDialogue, AssetReferenceGameObject interactableWindow)
	{
		if (_isOpening)
		{
			return;
		}

		_isOpening = true;
		_npcDialogue = npcDialogue;
		_interactableWindow = interactableWindow;
		dialogueOption = _npcDialogue.GetDialogueOption();
		// A null DialogueString means the NPC has nothing to say on this visit.
		if (dialogueOption.DialogueString == null)
		{
			//No dialogue for this NPC.
			gameObject.SetActive(true);
			OpenInteractableWindow();
		}
		else
		{
			UIWindow.Open(_dialogueWindow, null, DialogueOpened);
		}

		gameObject.SetActive(true);
	}

	private void DialogueOpened(UIWindow window)
	{
		if (window is DialogueWindow dialogueWindow)
		{
			dialogueWindow.Initialize(_npcDialogue, dialogueOption, OpenInteractableWindow);
		}
	}

	private void OpenInteractableWindow()
	{
		StartCoroutine(OpenInteractableAsync());
	}

	private IEnumerator OpenInteractableAsync()
	{
		if (Hero.Instance != null && Hero.Instance.HeroMovement != null)
		{
			Hero.Instance.HeroMovement.Freeze();
		}

		UIWindowStack mainStack = UICanvas.GetCanvasWindowStack(ECanvasType.MainStack);

		UIWindow.Back();
		// Waiting for the main stack's pending operation keeps the back step and the new open from
		// overlapping.
		yield return new WaitUntil(() => !mainStack.HasOperation());

		UIWindow.Open(_interactableWindow, OpenedWindow);
	}

	private void OpenedWindow(UIWindow window)
	{
		_isOpening = false;

		if (Hero.Instance != null && Hero.Instance.HeroMovement != null)
		{
			Hero.Instance.HeroMovement.Unfreeze();
		}
	}
}
