/*
 * Base for passive skills that are switched on and off through `ActivatePassive` and
 * `DeactivatePassive`, and that report progress through an event. It also builds a highest-rarity
 * key from the passive type number.
 */
using UnityEngine;

public abstract class PlayerPassive : PlayerSkill
{
  [SerializeField]
  protected EPlayerPassiveType _passiveType;
  [HideInInspector]
  public OnActivityChangedEvent OnActivityChanged;
  public abstract void ActivatePassive();
  public abstract void DeactivatePassive();
  protected override void Awake()
  {
    base.Awake();
    _highestRarityKey = "HighestRarityPassive" + ((int)_passiveType).ToString();
  }
  public EPlayerPassiveType PassiveType { get => _passiveType; }
  public delegate void OnActivityChangedEvent(float progress);

  public virtual int GetProgress()
  {
    // Passives that track no progress report 0.
    return 0;
  }
}
