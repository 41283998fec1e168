using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Slot controller used in WeaponWindow.
/// </summary>
public class WeaponUISubSlotController : WeaponUISlotController, IDropHandler
{
	#region Parameters

	[Header("Sub slot unique parameters")]
	[SerializeField] private Draggable _draggableWeapon;

	/// <summary>
	/// Weapon to interact with.
	/// </summary>
	public Draggable DraggableWeapon { get { return _draggableWeapon; } }

	#endregion

	#region Functions

	/// <summary>
	/// Enable or disable the highlight depending on weapon buffs.
	/// </summary>
	/// <param name="active"> Enables or disables highlight. </param>
	public virtual void SetBuffedHighlight(bool active)
	{
		// Does nothing when there is no linked weapon or it has no buffs.
		if (_linkedWeapon != null && _linkedWeapon.Buffs != null)
		{
			foreach (IApplyBuffs buff in _linkedWeapon.Buffs)
			{
				_weaponsController.SetHighlight(buff.GetShapeIndices(), active);
			}
		}
	}

	/// <summary>
	/// Enable or disable the highlight depending on weapon buffs.
	/// </summary>
	/// <param name="active"> Enables or disables highlight. </param>
	public virtual void SetBuffedHighlightForIndex(bool active, int index)
	{
		if (_linkedWeapon != null && _linkedWeapon.Buffs != null)
		{
			foreach (IApplyBuffs buff in _linkedWeapon.Buffs)
			{
				// Highlights the indices simulated for the given index instead of the buff's
				// current ones.
				_weaponsController.SetHighlight(buff.SimulateShapeIndices(index), active);
			}
		}
	}

	/// <summary>
	/// Soft destroys the slot, then disables its highlight.
	/// </summary>
	public override void SoftDestroy()
	{
		base.SoftDestroy();
		SetHighlight(false);
	}

	/// <summary>
	/// This method is called by UI system. It tries to swap two weapons. If the weapons are the same type and rarity, it tries to upgrade the weapon.
	/// </summary>
	/// <param name="eventData"> Data of triggered event by UI system. </param>
	public void OnDrop(PointerEventData eventData)
	{
		// Drops from objects without a Draggable, or from locked draggables, are ignored.
		if (!eventData.pointerDrag.TryGetComponent(out Draggable draggable) || !draggable.CanBeDragged) return;

		// The merge path needs a different draggable, a non-None type matching the dragged weapon
		// and an upgradable target. Rarities add as ints, e.g. 1 + 1 gives 2, and the dragged
		// weapon is removed from its slot.
		WeaponUISubSlotController dragController = draggable.SlotController;

		// weapon type and rarity check
		if (_draggableWeapon != draggable && _linkedWeapon != null && _linkedWeapon.WeaponType != EPlayerWeaponType.None && _linkedWeapon.WeaponType == dragController._linkedWeapon.WeaponType && _linkedWeapon.CanBeUpgraded())
		{
			// add up rarities
			_linkedWeapon.ChangeRarity((ERarity)((int)_linkedWeapon.Rarity + (int)dragController._linkedWeapon.Rarity));
			// delete weapon being dragged
			_weaponsController.RemoveWeapon(dragController._slotIndex);

			draggable.OnEndDrag(null);
			// The merged draggable stays locked. The target's draggable is left unchanged.
			draggable.CanBeDragged = false;
		}
		else
		{
			// When either side is slot 12, the two weapons are swapped directly. Any other pair
			// goes through the three-way swap that involves the discard slot.
			if (dragController._slotIndex == 12 || _slotIndex == 12)
			{
				_weaponsController.SwapWeapon(_slotIndex, dragController._slotIndex);

				draggable.OnEndDrag(null);
				// After a swap the target's draggable is unlocked and the dragged one is locked.
				_draggableWeapon.CanBeDragged = true;
				draggable.CanBeDragged = false;
			}
			else
			{
				WeaponUISubSlotController discardController = _weaponsController.GetDiscardSlot();

				// swap weapons
				_weaponsController.SwapWeapons(dragController._slotIndex, _slotIndex, discardController._slotIndex);

				draggable.OnEndDrag(null);
				_draggableWeapon.CanBeDragged = true;
				draggable.CanBeDragged = false;
			}
		}
	}

	#endregion
}
