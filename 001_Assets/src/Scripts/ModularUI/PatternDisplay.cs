/*
 * Colours a flat list of cell images read as rows five cells wide. Every cell is cleared first,
 * then each cell hit by the shape of a supported buff is marked, and finally the middle cell is
 * marked as the ability itself. Buffs other than the two types that carry a shape are skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Peldedex.UI
{
    /// <summary>
    ///     Previews the shape an ability buffs on the weapon grid, on a square of cells with the ability in the middle
    /// </summary>
    public class PatternDisplay : MonoBehaviour
    {
        [SerializeField, Tooltip("The cells of the pattern, row by row")]
        private List<Image> _patternCells = new List<Image>();

        [SerializeField] private Color _emptyColour = Color.clear;
        [SerializeField] private Color _ownerColour = Color.white;
        [SerializeField] private Color _buffedColour = Color.yellow;

        private const int PATTERN_WIDTH = 5;

        public void InitializePattern(PlayerActive playerActive)
        {
            gameObject.SetActive(true);

            foreach (Image cell in _patternCells)
            {
                cell.color = _emptyColour;
            }

            // With 25 cells the owner sits at index 12, which is row 2, column 2.
            int ownerIndex = _patternCells.Count / 2;

            if (playerActive.Buffs != null)
            {
                foreach (IApplyBuffs buff in playerActive.Buffs)
                {
                    List<GridPos> shape = buff switch
                    {
                        SubWeaponBuff subWeaponBuff => subWeaponBuff.BuffShape,
                        MainWeaponBuffApplicationCountBased mainWeaponBuff => mainWeaponBuff.BuffShape,
                        _ => null
                    };

                    if (shape == null)
                    {
                        continue;
                    }

                    foreach (GridPos gridPos in shape)
                    {
                        // The index test comes first because C# integer division truncates, so a
                        // small negative index would compute as row 0. The row test then keeps a
                        // position only if it lands X rows from the owner; with the owner at 12
                        // and an X of 1, only indices 15 to 19 pass.
                        int index = GridPos.GridPosToIndexPattern(ownerIndex, gridPos);

                        //skip positions that fall outside of the pattern or wrap onto another row
                        if (index >= 0 && index < _patternCells.Count && index / PATTERN_WIDTH == ownerIndex / PATTERN_WIDTH + gridPos.X)
                        {
                            _patternCells[index].color = _buffedColour;
                        }
                    }
                }
            }

            // Painted last so the owner keeps its colour even if a shape covers its cell.
            _patternCells[ownerIndex].color = _ownerColour;
        }
    }
}
