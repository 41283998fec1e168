/*
 * On Awake, disables or destroys its GameObject when _disableConfiguration equals
 * EBuildType.Retail. That is the default, so the object is removed unless another value is set.
 */
using UnityEngine;

public class DisableByBuildType : MonoBehaviour
{
    [SerializeField] private EBuildType _disableConfiguration = EBuildType.Retail;
    [Header("Optional")]
    [SerializeField] private bool _destroyGameObject;

    private void Awake()
    {
        if (_disableConfiguration == EBuildType.Retail)
        {
            if (_destroyGameObject)
            {
                Destroy(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
