/*
 * Previewed area-of-effect that, when it explodes, also passes its position to the drop callback
 * carried in a FlatPressDamageContext.
 */
using UnityEngine;

public class FlatPressPreviewAOE : ModifiedPreviewedAOE
{
    private UnityEngine.Events.UnityAction<Vector2> _onComplete;

    public override void Initialize(InitializationContext context)
    {
        base.Initialize(context);

        if (context is FlatPressDamageContext fp_context)
        {
            // The callback is taken only when DynamicStats is set.
            if (fp_context.DynamicStats != null)
            { 
                _onComplete = fp_context.OnDrop;
            }
        }
        _initialized = true;
    }

    public override void Explose()
    {
        base.Explose();
        _onComplete?.Invoke(transform.position);
    }
}
