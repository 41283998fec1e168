using UnityEngine;

/// <summary>
/// Weapon slot used during level-up, which also previews the buffs of an offered new weapon.
/// </summary>
public class WeaponUISubSlotControllerLevelUp : WeaponUISubSlotController
{
	#region Parameters

	[Header("Levelup")]
	[SerializeField] private LevelUpWindow _levelUpWindow;
	[SerializeField] private LockInSkillButton _lockinButton;

	#endregion

	#region Functions
	/// <summary>
	/// Initializes the slot controller. This includes setting the slot index and linked weapon.
	/// </summary>
	/// <param name="context"> Context of the initialization. </param>
	public override void Initialize(InitializationContext context)
	{
		base.Initialize(context);

		if (_lockinButton != null)
		{
			// Lock-in is only possible while this slot holds no weapon.
			_lockinButton.Interactable = _linkedWeapon == null;
		}

		// Grid movement is enabled for this slot on every initialization.
		_weaponsController.SetGridMovement(_slotIndex, true);
	}

	/// <summary>
	/// Set highlight depending on weapon buffs.
	/// </summary>
	/// <param name="active"> Enables or disables highlight. </param>
	public override void SetBuffedHighlightForIndex(bool active, int index)
	{
		// Current buff indices come from the base SetBuffedHighlight, not the index version. The
		// new weapon's buffs are then highlighted at the simulated index.
		base.SetBuffedHighlight(active);

		if (_levelUpWindow != null)
		{
			// Only the first level choice is consulted.
			LevelChoice levelUpChoice = _levelUpWindow.GetLevelChoice(0);

			if (levelUpChoice is NewWeaponChoice newWeapon && newWeapon.Weapon.heroWeapon.Buffs != null)
			{
				foreach (IApplyBuffs buff in newWeapon.Weapon.heroWeapon.Buffs)
				{
					_weaponsController.SetHighlight(buff.SimulateShapeIndices(index), active);
				}
			}
		}
	}

	#endregion
}
