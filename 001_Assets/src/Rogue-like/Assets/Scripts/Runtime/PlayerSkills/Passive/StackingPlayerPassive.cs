/*
 * Passive skill base that adds a stack count and a change event for it.
 */
using UnityEngine;

public abstract class StackingPlayerPassive : PlayerPassive
{
  [HideInInspector]
  public OnStackCountChangedEvent OnStackCountChanged;
  public delegate void OnStackCountChangedEvent(int stackCount);
  public abstract int GetStackCount();
}
