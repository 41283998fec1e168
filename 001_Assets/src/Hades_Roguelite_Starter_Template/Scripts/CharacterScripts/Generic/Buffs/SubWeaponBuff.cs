/*
 * Maps a buff's shape, a list of row and column offsets, onto slot indices in a 12-slot weapon
 * grid with three slots per row, then applies the buff to the weapons found there. LinkToWeapon
 * works out the shape around the owner's slot. For Static buffs it pushes each stat change into
 * the target weapon's static buffs, and for Dynamic ones it hooks the weapon's pre-shoot event.
 * The slots it touched are recorded, so OnPreWeaponSwap, raised by the skills object before
 * weapons change, undoes exactly those and unlinks. After a swap the buff stays unlinked until
 * LinkToWeapon is called again.
 */
using System.Collections.Generic;
using UnityEngine;

    [System.Serializable]
    public struct GridPos
    {
        public int X;
        public int Y;

        /// <summary>
        /// Returns the slot that lies X rows and Y columns from startPos, or -1 when the result
        /// leaves the grid or wraps into another row. Example: startPos 4 with (1, 1) gives 8,
        /// whose row 8/3 = 2 matches 4/3 + 1, so 8 is returned. startPos 5 with (0, 1) gives 6,
        /// which is in row 2 instead of row 1, so -1 is returned.
        /// </summary>
        public static int GridPosToIndex(int startPos, GridPos position)
        {
            int column = startPos + position.X * 3 + position.Y;

            // The row check rejects Y offsets that spill past a row edge. The range check catches
            // negative results, such as -1, which integer division would otherwise place in row 0,
            // and results past the last slot.
            if (column / 3 == startPos/3+position.X && column < 12 && column >= 0)
            {
                return column;
            }

            return -1;
        }

        /// <summary>
        /// Uses the same layout with five slots per row but makes no row or range check, so the
        /// result can be negative or wrap into a neighbouring row.
        /// </summary>
        public static int GridPosToIndexPattern(int startPos, GridPos position)
        {
            int column = startPos + position.X * 5 + position.Y;
            return column;
        }
    }

    public class SubWeaponBuff : WeaponBuff
    {
        [SerializeField] 
        protected List<GridPos> _buffShape = new List<GridPos>();
        /// <summary>
        /// Slots that actually received the buff during the current link; teardown walks this list.
        /// </summary>
        protected List<int> _buffsIndices = new List<int>();
        /// <summary>
        /// Result of the last shape calculation: one index per offset, in order, with -1 for
        /// offsets outside the grid.
        /// </summary>
        protected List<int> _shapeIndices = new List<int>();
        [Space]
        [SerializeField]
        protected EPlayerWeaponTags _requiredTags = EPlayerWeaponTags.None;
        
        public List<GridPos> BuffShape => _buffShape;

        protected virtual void Start()
        {
        }

        /// <summary>
        /// Rebuilds the list in place from _buffShape around indexOfThis, so callers can pass
        /// either the stored list or a fresh one.
        /// </summary>
        protected virtual void CalculateShape(ref List<int> indices, int indexOfThis)
        {
            indices.Clear();
            foreach (var gridPos in _buffShape)
            {
                var relativePosition = indexOfThis;
                var index = GridPos.GridPosToIndex(relativePosition, gridPos);
                indices.Add(index);
            }

        }

        public override void LinkToWeapon(PlayerSkills attack, int ownerIndex)
        {
            // Blocks double application, and a disabled component never links.
            if (_linked || !enabled) return;
            CalculateShape(ref _shapeIndices, ownerIndex);
            _linked = true;
            switch (_buffType)
            {
                case EBuffType.Static:
                    foreach (var index in _shapeIndices)
                    {
                        // Negative indices mark offsets outside the grid and empty slots hold
                        // null; both are skipped.
                        if (index >= 0 && attack.ActiveWeapons[index] != null)
                        {
                            if (_requiredTags != EPlayerWeaponTags.None &&
                                !attack.ActiveWeapons[index].WeaponTags.HasFlag(_requiredTags))
                                continue;
                            foreach (var buffChange in _buffChanges)
                            {
                                attack.ActiveWeapons[index].UpdateStaticStatBuff(buffChange.Key, buffChange.Value);
                            }

                            _buffsIndices.Add(index);
                        }
                    }

                    break;
                case EBuffType.Dynamic:
                    foreach (var index in _shapeIndices)
                    {
                        if (index >= 0 && attack.ActiveWeapons[index] != null)
                        {
                            if (_requiredTags != EPlayerWeaponTags.None &&
                                !attack.ActiveWeapons[index].WeaponTags.HasFlag(_requiredTags))
                                continue;
                            attack.ActiveWeapons[index].OnPreShoot += OnPreShoot;
                            _buffsIndices.Add(index);
                        }
                    }


                    break;
                case EBuffType.None:
                default:
                    break;
            }

            // If nothing was buffed, the link is rolled back so a later call can try again, and no
            // swap listener is registered.
            if (_buffsIndices.Count > 0)
            {
                attack.OnPreWeaponsChanged += OnPreWeaponSwap;
                _heroAttack = attack;
            }
            else
            {
                _linked = false;
            }
        }

        /// <summary>
        /// Undoes the link. ClearStaticBuffs is called on Static targets and the pre-shoot hook is
        /// removed from Dynamic targets, then the swap listener is dropped and the buff is marked
        /// unlinked.
        /// </summary>
        protected override void OnPreWeaponSwap()
        {
            if (!_linked || _heroAttack == null) return;
            switch (_buffType)
            {
                case EBuffType.Static:
                    foreach (var index in _buffsIndices)
                    {
                        if (_heroAttack.ActiveWeapons[index] != null)
                        {
                            _heroAttack.ActiveWeapons[index].ClearStaticBuffs();
                        }
                    }

                    _buffsIndices.Clear();
                    break;
                case EBuffType.Dynamic:
                    foreach (var index in _buffsIndices)
                    {
                        if (_heroAttack.ActiveWeapons[index] != null)
                        {
                            _heroAttack.ActiveWeapons[index].OnPreShoot -= OnPreShoot;
                        }
                    }

                    _buffsIndices.Clear();
                    break;
                case EBuffType.None:
                    break;
            }


            _linked = false;
            _heroAttack.OnPreWeaponsChanged -= OnPreWeaponSwap;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy. It reflects the last link, -1 entries
        /// included.
        /// </summary>
        public override List<int> GetShapeIndices()
        {
            return _shapeIndices;
        }

        /// <summary>
        /// Previews the shape for a hypothetical slot without touching this buff's own state.
        /// </summary>
        public override List<int> SimulateShapeIndices(int index)
        {
            var bonusIndices = new List<int>();
            CalculateShape(ref bonusIndices, index);

            return bonusIndices;
        }

        /// <summary>
        /// Counts buffed slots, so a slot reached by two offsets is counted twice.
        /// </summary>
        public override int GetAmountOfApplications()
        {
            return _buffsIndices.Count;
        }
    }
