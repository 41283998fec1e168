/*
 * Copies the tint of a linked UI Graphic's canvas renderer onto a TextMeshPro text whenever that
 * tint changes, checking once per frame.
 */
#region

using Peldedex.Logs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class TextColourMatcher : MonoBehaviour
{
    [SerializeField] private Graphic _colourSource;
    [SerializeField] private TMP_Text _targetText;

    private Color _lastKnownColour;

    private void Awake()
    {
        // If either link is missing, it logs a warning and destroys only this component, so the
        // GameObject stays in place.
        if (_colourSource == null || _targetText == null)
        {
            this.PostWarning("Attempted to colour match text on {0}, but one or more components were not linked!", name);
            Destroy(this);
            return;
        }

        _lastKnownColour = _colourSource.canvasRenderer.GetColor();
    }

    private void Update()
    {
        Color currentColour = _colourSource.canvasRenderer.GetColor();
        // The text colour is assigned only when the tint changes, not on every frame.
        if (currentColour != _lastKnownColour)
        {
            _lastKnownColour = currentColour;
            _targetText.color = _lastKnownColour;
        }
    }
}
