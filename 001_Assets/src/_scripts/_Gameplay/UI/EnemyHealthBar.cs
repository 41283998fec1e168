using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A pooled health bar claimed by a <see cref="Health"/>, following it as a child of the given parent.
/// </summary>
public class EnemyHealthBar : MonoBehaviour, IUseManualInitialization
{
    [SerializeField]
    private Slider _healthBar;

    public void UpdateHealthBar(float maxHealth, float currentHealth)
    {
        if (maxHealth == 0f)
        {
            return;
        }

        _healthBar.value = Mathf.Clamp01(currentHealth / maxHealth);
    }

    public void ShowHealthBar(bool show)
    {
        _healthBar.gameObject.SetActive(show);
    }

    public bool IsHealthBarVisible()
    {
        return _healthBar.gameObject.activeSelf;
    }

    public void EarlyInitialize(InitializationContext context)
    {
        if (context is BreakableContext breakableContext)
        {
            // Without a dedicated parent, the bar follows the owner of the health
            Transform parent = breakableContext.Parent != null ? breakableContext.Parent : breakableContext.SourceObject.transform;
            transform.SetParent(parent);
            transform.position = parent.position;
        }
    }

    public void Initialize(InitializationContext context)
    {
    }

    public void LateInitialize(InitializationContext context)
    {
    }

    public void PrepareForUsage()
    {
        ShowHealthBar(false);
    }

    public void SoftDestroy()
    {
        ShowHealthBar(false);
        transform.SetParent(null);
    }
}
