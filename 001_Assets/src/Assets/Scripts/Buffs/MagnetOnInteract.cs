/*
 * When the construction on the same object is used, it tells the drop spawner to absorb drops
 * toward the hero's transform; the interaction position is ignored.
 */
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(InteractableConstruction))]
public class MagnetOnInteract : MonoBehaviour
{
    protected InteractableConstruction _linkedInteractable;
    
    public const string LOCALIZATION_PARAMETER = "InteractableConstruction";
    public const string BUFF_LOCALIZATION_PARAMETER = "InteractableBuff";
    
    protected virtual void Awake()
    {
        _linkedInteractable = GetComponent<InteractableConstruction>();
        _linkedInteractable.OnInteract += OnInteract;
    }

    protected void OnInteract(Vector2Int Position)
    {
        DropSpawner.Instance.AbsorbToTarget(Hero.Instance.transform);
    }
}
