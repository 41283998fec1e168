/*
 * Marks the attached Health immune on Awake; MarkDamageable and MarkImmune toggle that flag, and
 * subclasses can override them.
 */
using UnityEngine;

[RequireComponent(typeof(Health))]
public class ImmuneOffscreen : MonoBehaviour
{
    private Health _linkedHealth;

    private void Awake()
    {
        _linkedHealth = GetComponent<Health>();
        
        MarkImmune();
    }

    public virtual void MarkDamageable()
    {
        _linkedHealth.IsImmune = false;
    }

    public virtual void MarkImmune()
    {
        _linkedHealth.IsImmune = true;
    }
}
