/*
 * Runs every scene change from one persistent instance, which loads the save data once in Awake
 * and loads _firstScene in Start. Each change is a coroutine that fades out, stops the current
 * game and repools the listed pools. It then swaps the old scene for an additive loading screen
 * and loads the target scene additively as the active scene. It waits for pools, player spawning
 * and game data, prepares the game, removes the loading screen and starts the game.
 * CurrentLoadingState follows these steps and blocks a second load.
 */
using System.Collections;
using System.Collections.Generic;
using Peldedex;
using Peldedex.IO;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.SceneManagement;

// Persistent boot object: loads the save at boot, then moves between scenes (named after their ESceneType) behind an
// additive loading screen, going through the EInitializationStep steps, and starts the game of the scene it arrives in.
public class SceneLoader : MonoBehaviour
{
    #region Definitions and Variables
    [SerializeField] private ESceneType _firstScene = ESceneType.HUB;
    [SerializeField] private string _loadingScreenScene = "LoadingScreen";
    [SerializeField] private float _fadeDuration = 0.5f;

    [Tooltip("Pools whose active objects are put back when a scene is left, so they don't spill into the next one.")]
    [SerializeField] private List<PoolableObjectReference> _objectsToRepool = new List<PoolableObjectReference>();

    private static SceneLoader _instance;

    public static ESceneType SceneType { get; private set; }
    public static EInitializationStep CurrentLoadingState { get; private set; }
    #endregion

    #region Unity Functions
    private void Awake()
    {
        // A second SceneLoader is destroyed before it reaches the save loading below, so only the
        // surviving instance reads the save.
        if (_instance != null)
        {
            this.PostWarning("SceneLoader instance already existed, destroying the latter.");
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);

        FileAccessAssistant.Initialize();
        SaveData.LoadSaveData();
        this.PostLog("Save data loaded");
    }

    private void Start()
    {
        LoadScene(_firstScene);
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
    #endregion

    #region Loading
    public static void LoadScene(ESceneType sceneType)
    {
        // Loads are accepted only from Inactive or Complete; Complete is set before the final fade
        // in, so a new load may begin while that fade runs.
        if (CurrentLoadingState != EInitializationStep.Inactive && CurrentLoadingState != EInitializationStep.Complete)
        {
            Log.PostWarning($"Attempted to load {sceneType} while already loading {SceneType}");
            return;
        }

        _instance.StartCoroutine(_instance.LoadSceneSequence(sceneType));
    }

    private IEnumerator LoadSceneSequence(ESceneType sceneType)
    {
        CurrentLoadingState = EInitializationStep.Started;
        // Captured before anything is loaded, because an additively loaded scene does not become
        // active and the old scene must still be found to unload it.
        Scene previousScene = SceneManager.GetActiveScene();
        yield return Fade(1f);

        CurrentLoadingState = EInitializationStep.AntiSpill;
        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.StopGame();
        }

        foreach (PoolableObjectReference objectToRepool in _objectsToRepool)
        {
            PooledObjects.Instance.RepoolObjects(objectToRepool);
        }

        // The loading screen arrives before the previous scene is unloaded, so a scene stays
        // loaded throughout.
        yield return SceneManager.LoadSceneAsync(_loadingScreenScene, LoadSceneMode.Additive);
        yield return SceneManager.UnloadSceneAsync(previousScene);
        yield return Fade(0f);

        CurrentLoadingState = EInitializationStep.LoadingTargetScene;
        // Set before the scene's objects wake, DisableBySceneLoaded reads it in Awake.
        SceneType = sceneType;
        // The scene's name must match the ESceneType member's name exactly.
        yield return SceneManager.LoadSceneAsync(sceneType.ToString(), LoadSceneMode.Additive);

        CurrentLoadingState = EInitializationStep.ActivateDestinationScene;
        Scene destinationScene = SceneManager.GetSceneByName(sceneType.ToString());
        SceneManager.SetActiveScene(destinationScene);
        PooledObjects.Instance.SceneToSpawnIn = destinationScene;
        this.PostLog($"{sceneType} loaded");

        if (FMODMusicPlayer.Instance != null)
        {
            FMODMusicPlayer.Instance.SwitchMusic(sceneType == ESceneType.HUB ? MusicState.HUB : MusicState.Combat1);
        }

        // Let the scene's objects start, then wait for their pools, the player and the game data.
        yield return null;
        PlayerSpawner playerSpawner = FindAnyObjectByType<PlayerSpawner>();
        GameDataTouchpoint gameDataTouchpoint = GameDataTouchpoint.Instance;
        // Waits while pools update, while a found PlayerSpawner is spawning, or while the game
        // data is missing; a scene without a spawner or touchpoint skips that check.
        yield return new WaitWhile(() => PooledObjects.Instance.IsUpdatingPool
            || (playerSpawner != null && playerSpawner.IsSpawning)
            || (gameDataTouchpoint != null && gameDataTouchpoint.GameData == null));

        if (gameDataTouchpoint != null)
        {
            gameDataTouchpoint.PrepareGame();
        }

        CurrentLoadingState = EInitializationStep.UnloadLoadingScreen;
        // Fades back to full so that removing the loading screen and starting the game stay
        // hidden.
        yield return Fade(1f);
        yield return SceneManager.UnloadSceneAsync(_loadingScreenScene);

        if (gameDataTouchpoint != null)
        {
            gameDataTouchpoint.StartGame();
            this.PostLog($"{sceneType} game started");
        }

        CurrentLoadingState = EInitializationStep.Complete;
        yield return Fade(0f);
    }

    private IEnumerator Fade(float fadeLevel)
    {
        // Starts from the fader's current level and waits in unscaled time, so the wait still ends
        // when Time.timeScale is 0.
        Fader.Instance.StartFading(Fader.Instance.GetCurrentFadeLevel(), fadeLevel, _fadeDuration, true);
        yield return new WaitForSecondsRealtime(_fadeDuration);
    }
    #endregion
}

// Imported by DisableBySceneLoaded; holds no types of its own (a type here would shadow FMOD inside Peldedex namespaces).
namespace Peldedex.Integrations.FMOD { }
