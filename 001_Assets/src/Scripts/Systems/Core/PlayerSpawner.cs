/*
 * Creates the player character through Addressables and swaps it on request. Start reads the saved
 * character index, makes sure at least one character counts as unlocked, and spawns at this
 * object's position inside the starting camera bounds. A swap fades the screen out, releases the
 * current instance while remembering its position and camera bound collider, spawns the new
 * character there, and fades back in once it exists. PlayerCreation finishes each spawn by placing
 * the instance in the pool's scene and pointing the camera at it.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

public class PlayerSpawner : SerializedMonoBehaviour
{
    [SerializeField] private PlayerCharacterList _playerCharacterList = null;
    [SerializeField] private Collider2D _startingCollider = null;

    [Header("Fading")]
    [SerializeField] private float _durationFadeIn = 0.5f;
    [SerializeField] private float _durationFadeOut = 0.5f;

    private List<CharacterSelection> _playerCharacters = new List<CharacterSelection>();

    private Collider2D _previousCollider = null;
    private int _playerIndex = 0;

    private Vector2 _previousPosition = Vector2.zero;
    private GameObject _spawnedPlayer = null;

    public bool IsSpawning { get; private set; } = false;
    private void Start()
    {
        if (!StatisticsHelper.TryGetInt("CurrentPlayerCharacter", out _playerIndex))
            _playerIndex = 0;

        // A missing key leaves the count at 0, so a fresh save is written as having one unlocked
        // character.
        StatisticsHelper.TryGetInt("UnlockedPlayerCharacters", out int unlockedCharacters);
        if(unlockedCharacters <= 0)
            StatisticsHelper.SetInt("UnlockedPlayerCharacters", 1);

        _playerCharacters = _playerCharacterList.PlayerCharactersInfo;
        
        _previousPosition = transform.position;
        _previousCollider = _startingCollider;
        SpawnCharacter();
    }

    private IEnumerator PlayerCreation(AsyncOperationHandle<GameObject> asyncOperation, System.Action callback)
    {
        // True from the start of the request until the instance is set up, just before the
        // callback runs.
        IsSpawning = true;

        yield return asyncOperation;

        if(asyncOperation.Result.scene != PooledObjects.Instance.SceneToSpawnIn)
        {
            SceneManager.MoveGameObjectToScene(asyncOperation.Result, PooledObjects.Instance.SceneToSpawnIn);
        }

        _spawnedPlayer = asyncOperation.Result;

        if(_spawnedPlayer.TryGetComponent(out Rigidbody2D playerRigidbody))
        {
            // Continuous detection sweeps the body between physics steps, not only at the step
            // positions.
            playerRigidbody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        }

        MainCamera.Instance.Target = _spawnedPlayer.transform;
        // Restores the bounds that were active before a swap, or the starting collider on the
        // first spawn.
        MainCamera.Instance.SetCollider(_previousCollider);

        IsSpawning = false;
        callback?.Invoke();
    }

    private void OnDestroy()
    {
        if(_playerIndex < 0 || _playerIndex >= _playerCharacters.Count) { return; }

        if (_playerCharacters != null)
        {
            _playerCharacters[_playerIndex].CharacterAssetRef.ReleaseInstance(_spawnedPlayer);
        }

        _playerCharacters[_playerIndex].CharacterAssetRef.ReleaseAsset();
    }

    public void SpawnCharacter(int index, System.Action callback)
    {
        StartCoroutine(ChangeCharacters(index, callback));
    }

    private IEnumerator ChangeCharacters(int index, System.Action callback)
    {
        Fader.Instance.StartFading(0f, 1f, _durationFadeIn, true);

        yield return new WaitForSecondsRealtime(_durationFadeIn);
        CleanUpCharacter();

        _playerIndex = index;

        SpawnCharacter(callback);

        // _spawnedPlayer is set only after the async instantiation completes, so the screen stays
        // faded until the new character exists.
        yield return new WaitUntil(()=> _spawnedPlayer != null);
        Fader.Instance.StartFading(1f, 0f, _durationFadeOut, true);
    }

    private void CleanUpCharacter()
    {
        if (_playerCharacters == null) { return; }

        if(_playerIndex < 0 || _playerIndex >= _playerCharacters.Count) { return; }

        if (_playerCharacters != null)
        {
            // Saved so the replacement spawns where the old character stood and inside the same
            // camera bounds.
            _previousPosition = _spawnedPlayer.transform.position;
            _previousCollider = MainCamera.Instance.BoundCollider;
            _playerCharacters[_playerIndex].CharacterAssetRef.ReleaseInstance(_spawnedPlayer);
        }

        Destroy(_spawnedPlayer);
        _spawnedPlayer = null;
    }

    private void SpawnCharacter(System.Action callback = null)
    {
        // An out-of-range index falls back to 0; e.g. a saved index of 4 with three characters
        // spawns the first one.
        if (_playerIndex < 0 || _playerIndex >= _playerCharacters.Count) { _playerIndex = 0; }

        StartCoroutine(PlayerCreation(_playerCharacters[_playerIndex].CharacterAssetRef.InstantiateAsync(_previousPosition, Quaternion.identity), callback));
    }
}
