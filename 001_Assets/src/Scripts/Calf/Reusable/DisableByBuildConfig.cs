/*
 * On Awake, disables or destroys its GameObject when the serialized _disableConfiguration flags
 * include EBuildConfig.Complete; _destroyGameObject chooses destroying over deactivating.
 */
using UnityEngine;

public class DisableByBuildConfig : MonoBehaviour
{
    [SerializeField] private EBuildConfig _disableConfiguration;
    [Header("Optional")]
    [SerializeField] private bool _destroyGameObject;

    private void Awake()
    {
        if (_disableConfiguration.HasFlag(EBuildConfig.Complete))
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
