/*
 * Keeps an animator's AnimationSpeed parameter in step with the tempo. Start caches the Animator,
 * subscribes to BPM changes and applies BPM / 80, for example 160 BPM gives speed 2. The handler
 * reapplies the ratio, and OnDestroy unsubscribes. A BPM of 0 is skipped, which leaves the
 * previous speed in place.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class HubAnimation : MonoBehaviour
{
    // Constants
    private const string ANIMATION_SPEED = "AnimationSpeed";

    private const int ANIMATION_BPM = 80;

    private Animator _animator;
    private float _animationSpeed;


    private void Start()
    {
        _animator = GetComponent<Animator>();

        if (PaceController.Instance != null)
        {
            PaceController.Instance.OnBPMChanged += OnBPMChanged;

            if (PaceController.Instance.BPM != 0)
            {
                _animationSpeed = PaceController.Instance.BPM / (float)ANIMATION_BPM;
                _animator.SetFloat(ANIMATION_SPEED, _animationSpeed);
            }
        }
    }

    private void OnBPMChanged(int BPM)
    {
        if (BPM != 0)
        {
            _animationSpeed = BPM / (float)ANIMATION_BPM;
            _animator.SetFloat(ANIMATION_SPEED, _animationSpeed);
        }
    }

    private void OnDestroy()
    {
        if (PaceController.Instance != null)
        {
            PaceController.Instance.OnBPMChanged -= OnBPMChanged;
        }
    }
}
