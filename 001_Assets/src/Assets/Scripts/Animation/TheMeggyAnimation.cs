using UnityEngine;

[RequireComponent(typeof(Animator), typeof(SpriteRenderer))]
public class TheMeggyAnimation : EnemyAnimation
{
    /// <summary>
    /// Empty so enabling never randomizes the cycle start point.
    /// </summary>
    protected override void OnEnable()
    {
    }

    protected override void FixedUpdate()
    {
        // override so the Meggies are independent of the hero's direction
    }
}
