/*
 * Hides a sprite renderer when prepared, then shows the chosen sprite once a delay in beats or
 * seconds has passed. Initialize sets the countdown, Update decrements it by frame time, and
 * SoftDestroy hides the renderer again and cancels a pending reveal.
 */
using UnityEngine;

public class ShowSpriteAfterTime : MonoBehaviour, IUseManualInitialization
{
    #region Variables
    [SerializeField]
    protected SpriteRenderer _renderer;
    [SerializeField]
    protected Sprite _sprite;
    [SerializeField]
    protected BeatSecondVariable _activationDelay = new BeatSecondVariable(0.5f, true);

    /// <summary>
    /// Negative means idle; only a positive value counts down, so a zero delay never reveals.
    /// </summary>
    private float _timeUntillActivation = -1f;
    #endregion

    #region Unity methods

    private void Update()
    {
        if (_timeUntillActivation > 0f)
        {
            _timeUntillActivation -= Time.deltaTime;
            if (_timeUntillActivation <= 0f)
            {
                ChangeSprite();
            }
        }
    }
    #endregion

    private void ChangeSprite()
    {
        // With no sprite assigned, the renderer stays hidden.
        if (_sprite != null)
        {
            _renderer.sprite = _sprite;
            _renderer.enabled = true;
        }
    }

    #region Interface methods
    public void EarlyInitialize(InitializationContext context) { }

    public void Initialize(InitializationContext context)
    {
        _timeUntillActivation = (float)_activationDelay.GetSeconds();
    }

    public void LateInitialize(InitializationContext context) { }

    public void PrepareForUsage()
    {
        _renderer.enabled = false;
        _renderer.sprite = null;
    }

    public void SoftDestroy()
    {
        _renderer.enabled = false;
        _renderer.sprite = null;
        _timeUntillActivation = -1f;
    }
    #endregion
}
