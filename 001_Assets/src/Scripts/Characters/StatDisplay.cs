/*
 * On start, points the localized name label at the current hero's character name term.
 */
using I2.Loc;
using UnityEngine;

public class StatDisplay : MonoBehaviour
{
    [SerializeField]
    private Localize _currentCharacterName;

    private void Start()
    {
        _currentCharacterName.SetTerm(Hero.Instance.CharacterName.mTerm);
    }

}
