/*
 * Serializable tutorial step: creator, pages to show, and activation and completion events.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class TutorialSection {
  public TutorialCreator TutorialCreator;
  public UnityEvent OnActivate;
  public Vector2Int PagesToShow = Vector2Int.zero;
  public UnityEvent OnComplete;
}
