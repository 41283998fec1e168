using UnityEngine;

/// <summary>
/// Makes the object alphaless when the object is waiting for usage in the pool/sleeping. On initialization collection,
/// it sets the alpha back to 1.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class AlphalessWhenWaitingInPool : MonoBehaviour, IUseManualInitialization
{
    /// <summary>
    /// Looked up lazily, so it works whichever of these methods runs first, even before Awake.
    /// </summary>
    private CanvasGroup _linkedCanvasGroup;
    
    public void EarlyInitialize(InitializationContext context)
    {
        CheckCachedCanvasGroup();
        // Visible again only once the initialization pass reaches this object. PrepareForUsage
        // also zeroes alpha, so a freshly prepared object stays hidden until then.
        _linkedCanvasGroup.alpha = 1;
    }

    public void Initialize(InitializationContext context)
    {
    }

    public void LateInitialize(InitializationContext context)
    {
    }

    public void PrepareForUsage()
    {
        CheckCachedCanvasGroup();
        _linkedCanvasGroup.alpha = 0;
    }

    public void SoftDestroy()
    {
        CheckCachedCanvasGroup();
        _linkedCanvasGroup.alpha = 0;
    }

    /// <summary>
    /// Lower priorities run first in ManuallyInitialized.
    /// </summary>
    public virtual int GetPriority() => 1;

    private void CheckCachedCanvasGroup()
    {
        if (_linkedCanvasGroup == null) _linkedCanvasGroup = GetComponent<CanvasGroup>();
    }
}
