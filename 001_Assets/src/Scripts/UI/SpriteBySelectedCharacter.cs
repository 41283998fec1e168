/*
 * Picks this Image's sprite once in Awake, from a serialized map keyed by the stored
 * CurrentPlayerCharacter statistic.
 */
#region

using System.Collections.Generic;
using Peldedex.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

#endregion

/// <summary>
/// Very simple. Makes an image change depending on
/// what our "selected" character is.
/// </summary>
[RequireComponent(typeof(Image))]
public class SpriteBySelectedCharacter : SerializedMonoBehaviour
{
    [SerializeField] private Dictionary<int, Sprite> _gameOverSprites = new Dictionary<int, Sprite>();

    private Image _linkedImage;

    private void Awake()
    {
        _linkedImage = GetComponent<Image>();

        if (!StatisticsHelper.TryGetInt("CurrentPlayerCharacter", out int selectedCharacter, true))
        {
            // When the lookup fails, key 0 is used instead, so character 0's sprite is shown.
            selectedCharacter = 0;
        }

        // With no sprite for the key, the Image's whole GameObject is hidden instead of showing
        // whatever sprite it already had.
        if (!_gameOverSprites.ContainsKey(selectedCharacter))
        {
            _linkedImage.gameObject.SetActive(false);
            return;
        }

        _linkedImage.sprite = _gameOverSprites[selectedCharacter];
    }
}
