/*
 * When pressed, this button asks the linked level-up window for a choice and passes this button's
 * slot index on only if the choice's upgrade type is among this button's allowed flags.
 */
using Peldedex.UI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class LockInSkillButton : UIButton
{
	[SerializeField]
	[Tooltip("The index of the (weapon)slot this represents.")]
	private int _index = -1;

	[SerializeField]
	[Tooltip("The index of the level choices this represents.")]
	private int _choiceIndex = -1;

	[SerializeField]
	private LevelUpWindow _window;

	[SerializeField]
	private EUpgradeType _upgradeType;

	protected override void ButtonPressed()
	{
		base.ButtonPressed();
		// A negative choice index, including the default of -1, falls back to choice 0.
		LevelChoice levelChoice = _window.GetLevelChoice((_choiceIndex < 0) ? 0 : _choiceIndex);
		if (levelChoice != null && _upgradeType.HasFlag(levelChoice.UpgradeType))
		{
			_window.OnChoiceSelected(_index);
		}
	}
}
