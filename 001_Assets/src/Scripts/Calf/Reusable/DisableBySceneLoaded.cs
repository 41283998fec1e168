/*
 * Disables or destroys its GameObject when SceneLoader.SceneType matches the serialized scene
 * type. The check runs in Awake, or in Start when _onAwake is false, which lets it read the scene
 * type after Awake calls have run.
 */
using Peldedex.Integrations.FMOD;
using UnityEngine;

public class DisableBySceneLoaded : MonoBehaviour
{
    [SerializeField] private ESceneType _sceneType;
    [SerializeField] private bool _onAwake = true;
    [Header("Optional")]
    [SerializeField] private bool _destroyGameObject;

    private void Awake()
    {
        if (_onAwake)
        {
            TryDisable();
        }
    }

    private void Start()
    {
        if (!_onAwake)
        {
            TryDisable();
        }
    }

    private void TryDisable()
    {
        if (_sceneType == SceneLoader.SceneType)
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
