/*
 * Fills one shrine option from a buff and wires its button to the given callback. Any earlier
 * callback is swapped out, so a reused display never fires a stale choice, and the callback is
 * unhooked when the display is destroyed.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Peldedex.UI
{
    /// <summary>
    ///     One buff option of the shrine window: its header, its description and the button choosing it
    /// </summary>
    public class ShrineInformationDisplay : MonoBehaviour
    {
        [SerializeField] private Localize _header;
        [SerializeField] private TMP_Text _description;
        [SerializeField] private UIButton _linkedButton;

        private UnityAction _onSelected;

        private void OnDestroy()
        {
            if (_onSelected != null)
            {
                _linkedButton.OnPressed.RemoveListener(_onSelected);
            }
        }

        public void Initialize(InteractionBuff buff, UnityAction onSelected)
        {
            _header.SetTerm(buff.SelectionDisplayHeader.mTerm);
            // When DisplayStats is set the stat description is shown; otherwise the header is
            // converted to a string.
            _description.text = buff.DisplayStats ? buff.GetDescriptionString() : (string)buff.DisplayHeader;

            if (_onSelected != null)
            {
                _linkedButton.OnPressed.RemoveListener(_onSelected);
            }

            _onSelected = onSelected;
            _linkedButton.OnPressed.AddListener(_onSelected);
            // The listener is attached even when the buff cannot be chosen; only the button's
            // interactable state blocks the press.
            _linkedButton.Interactable = buff.CanBeChosen();

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            // Hiding leaves the listener attached until the next Initialize or until the display
            // is destroyed.
            gameObject.SetActive(false);
        }
    }
}
