/*
 * On a Steam Deck, detected through Steamworks once Steam is initialized and running, enlarges
 * each listed text field by a fixed number of points in Awake.
 */
using System.Collections.Generic;
using Steamworks;
using TMPro;
using UnityEngine;

public class ScaleTextOnHandheld : MonoBehaviour
{
	[SerializeField]
	private List<TMP_Text> _targetTextFields;

	[SerializeField]
	private int _amountIncrease = 2;

	private void Awake()
	{
		if (SteamManager.Initialized && SteamAPI.IsSteamRunning() && SteamUtils.IsSteamRunningOnSteamDeck())
		{
			Scale();
		}
	}

	private void Scale()
	{
		foreach (TMP_Text targetTextField in _targetTextFields)
		{
			// For auto-sized text, TextMeshPro computes fontSize itself, so the maximum size is
			// raised instead; fixed text raises fontSize directly, e.g. 24 becomes 26 with the
			// default 2.
			if (targetTextField.enableAutoSizing)
			{
				targetTextField.fontSizeMax += _amountIncrease;
			}
			else
			{
				targetTextField.fontSize += _amountIncrease;
			}
		}
	}
}
