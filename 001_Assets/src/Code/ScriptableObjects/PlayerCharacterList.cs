/*
 * Describes selectable player characters: each entry pairs locked and unlocked sprites with an
 * addressable character asset and a localized name and job, and one asset holds the ordered list
 * of entries along with fixed integer character ids.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Sirenix.OdinInspector;

[System.Serializable]
public class CharacterSelection
{
    public Sprite UnlockedSprite;
    public Sprite LockedSprite;
    public AssetReference CharacterAssetRef;
    public LocalizedString CharacterName = (LocalizedString)null;
    public LocalizedString CharacterJob = (LocalizedString)null;
}

[CreateAssetMenu(menuName = "Scriptable Objects/Info/playerCharacters")]
public class PlayerCharacterList : SerializedScriptableObject
{
    [SerializeField] private List<CharacterSelection> _playerCharacters = new List<CharacterSelection>();
    /// <summary>
    /// Returns the serialized list itself rather than a copy, so any change a caller makes alters
    /// the asset's data.
    /// </summary>
    public List<CharacterSelection> PlayerCharactersInfo => _playerCharacters;

    public const int FALCO_ID = 0;
    public const int LYDIA_ID = 2;
    public const int AMY_ID = 1;
}
