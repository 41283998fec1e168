using UnityEngine;

// Loads its target scene through the SceneLoader: the hub's run portal, and the run end buttons (retry, back to hub).
public class LevelLoader : MonoBehaviour
{
    [SerializeField] private ESceneType _targetScene = ESceneType.Gamescene;

    public void GoToLevel()
    {
        SceneLoader.LoadScene(_targetScene);
    }
}
