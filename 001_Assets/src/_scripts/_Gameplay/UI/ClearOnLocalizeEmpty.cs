using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
///     <para>Simple class for erasing the text when an empty localisation string is given</para>
/// </summary>
[RequireComponent(typeof(Localize), typeof(TMP_Text))]
public class ClearOnLocalizeEmpty : MonoBehaviour
{
    private Localize _localize;
    private TMP_Text _text;

    void Awake()
    {
        _localize = GetComponent<Localize>();
        _text = GetComponent<TMP_Text>();
    }

    public void OnLocalize()
    {
        // Clears only when the term is exactly empty. A null term does not match this check.
        if (_text && _localize && _localize.Term == string.Empty)
        {
            _text.text = string.Empty;
        }
    }
}
