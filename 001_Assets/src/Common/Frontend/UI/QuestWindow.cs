/*
 * Keeps the canvas non-interactive while quest animations play, overriding any other interactivity
 * request until QuestAnimationsPlaying is cleared.
 */
using Peldedex.UI;
using UnityEngine;

public class QuestWindow : UIWindow
{
	private bool _questAnimationsPlaying;

	public bool QuestAnimationsPlaying
	{
		get
		{
			return _questAnimationsPlaying;
		}
		set
		{
			_questAnimationsPlaying = value;
			SetCanvasInteractable(!_questAnimationsPlaying);
		}
	}

	protected override void SetCanvasInteractable(bool setActive)
	{
		base.SetCanvasInteractable(setActive && !_questAnimationsPlaying);
	}
}
