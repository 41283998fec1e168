/*
 * On a Steam Deck, detected through Steamworks once Steam is initialized and running, enlarges the
 * target rect in Awake.
 */
using Steamworks;
using UnityEngine;

public class ScaleRectTransformOnHandheld : MonoBehaviour
{
	[SerializeField]
	private RectTransform _targetImage;

	[SerializeField]
	private float _sizeMultiplier = 1.15f;

	private void Awake()
	{
		if (SteamManager.Initialized && SteamAPI.IsSteamRunning() && SteamUtils.IsSteamRunningOnSteamDeck())
		{
			Scale();
		}
	}

	private void Scale()
	{
		// e.g. 200×50 with the default 1.15 becomes 230×57.5.
		_targetImage.sizeDelta *= _sizeMultiplier;
	}
}
