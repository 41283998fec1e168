/*
 * Loads a text asset into a TextMeshPro label at Start, splitting it on CRLF line breaks and
 * rejoining the rows with plain newlines.
 */
using UnityEngine;
using TMPro;

public class Credits : MonoBehaviour
{
    [SerializeField] private TMP_Text _text = null;
    [SerializeField] private TextAsset _creditsFile = null;

    public const string ROW_SEPARATOR = "\n";
    public const string ALTERNATIVE_ROW_SEPARATOR = "\r";

    private string[] _creditLines;

    private void Start()
    {
        _text.text = "";
        var rows = _creditsFile.text.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
        _creditLines = rows;
        FillText();      
    }

    private void FillText()
    {        
        _text.text = "";
        for ( int x = 0;  x  < _creditLines.Length; x ++)
        {
            string cTextLine = _creditLines[x];
            // Only rows that are exactly a lone \n or \r are dropped; they still get a separator
            // after them, so the blank line stays.
            if  (cTextLine != ALTERNATIVE_ROW_SEPARATOR &&  cTextLine != ROW_SEPARATOR) 
                _text.text+= _creditLines[x];
            // No separator follows the last row, so "A\r\nB" becomes "A\nB".
            if (x < _creditLines.Length - 1)  _text.text+= ROW_SEPARATOR;
        }
    } 
}
