/*
 * Calls GameState.Quit when pressed, adding the listener in Start and removing it in OnDestroy.
 */
using Peldedex.UI;
using UnityEngine;

public class QuitButton : UIButton
{
	private void Start()
	{
		base.OnPressed.AddListener(GameState.Quit);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		base.OnPressed.RemoveListener(GameState.Quit);
	}
}
