/*
 * Rotates this object to match the main camera's rotation once: at Start if MainCamera already
 * exists, otherwise when GameDataTouchpoint raises OnPreStartGame.
 */
using UnityEngine;

public class AlignWithView : MonoBehaviour
{
    private void Start()
    {
        if (MainCamera.Instance != null)
        {
            transform.rotation = MainCamera.Instance.CameraRotationQuaternion;
        }
        else
        {
            if(GameDataTouchpoint.Instance != null)
            {
                // Deferred one-shot alignment; Align unsubscribes itself after it runs.
                GameDataTouchpoint.Instance.OnPreStartGame += Align;
            }
        }
    }

    private void OnDestroy()
    {
        if(GameDataTouchpoint.Instance != null)
        {
            // Covers an object destroyed before the event ever fired.
            GameDataTouchpoint.Instance.OnPreStartGame -= Align;
        }
    }

    private void Align()
    {
        if(MainCamera.Instance != null)
        {
            transform.rotation = MainCamera.Instance.CameraRotationQuaternion;
        }

        if(GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame -= Align;
        }
    }
}
