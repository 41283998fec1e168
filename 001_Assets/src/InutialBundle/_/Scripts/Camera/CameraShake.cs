/*
 * While shakeDuration is positive, each frame moves the camera from the local position saved on
 * enable by a random point in the unit sphere, scaled by shakeAmount and a percentage setting.
 * When the duration runs out, the camera is put back at the saved position.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    #region Fields

    public Transform camTransform;
    public float shakeDuration;
    public float shakeAmount = 0.7f;
    public float decreaseFactor = 1.0f;

    private Vector3 originalPos;

    private const float PERCENT_CONVERSION = 0.01f;

    #endregion

    #region MonoBehaviour Functions

    private void Awake()
    {
        if (camTransform == null)
        {
            camTransform = GetComponent(typeof(Transform)) as Transform;
        }
    }

    private void OnEnable()
    {
        // The rest position is captured here, so any move made to the camera while it shakes is
        // overwritten until the shake ends.
        originalPos = camTransform.localPosition;
    }
    private void Update()
    {
        // A zero deltaTime, as when time is paused, freezes the shake without using up its
        // duration.
        if((Time.deltaTime == 0) || (shakeDuration <= 0.0f))
        {
            return;
        }

        // Example: with an effectiveness of 100 and shakeAmount 0.7, the offset radius is 100 *
        // 0.01 * 0.7 = 0.7 units.
        camTransform.localPosition = originalPos + (GameDataTouchpoint.Instance.ScreenShakeEffectiveness * PERCENT_CONVERSION * shakeAmount * Random.insideUnitSphere);

        shakeDuration -= Time.deltaTime * decreaseFactor;
        if (shakeDuration <= 0.0f)
        {
            shakeDuration = 0.0f;
            camTransform.localPosition = originalPos;
        }
    }

    #endregion
}
