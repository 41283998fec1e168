using Peldedex;
using Peldedex.Logs;
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.Events;

/// <summary>
/// Manages the spawning and dynamic loading of world chunks and their spawnables.
/// </summary>
public class ChunkManager : SerializedMonoBehaviour
{
    #region Serialized Fields

    /// <summary>
    /// Chunk prefabs to pick from. Must not be empty, since chunk selection indexes into it. The
    /// non-random layout walks it column by column.
    /// </summary>
    [SerializeField]
    private List<PoolableObjectReference> _chunkReferences;

    [Space]
    [SerializeField]
    private List<PoolableObjectReference> _constructions;

    [Space]
    [SerializeField]
    private List<PoolableObjectReference> _altars;

    [Space]
    [SerializeField]
    private List<PoolableObjectReference> _shrines;

    [Space]
    [SerializeField]
    private List<PoolableObjectReference> _breakables;

    [Space]
    [SerializeField]
    private Dictionary<int, Dictionary<EChunkSpawnables, PoolableObjectReference>> _unlockableSpawnables;

    /// <summary>
    /// Height in chunks of the repeating non-random layout. Must be non-zero when _randomize is
    /// off, because GetChunkIndex divides by it.
    /// </summary>
    [SerializeField]
    private int _chunkRows;

    /// <summary>
    /// Width in chunks of the repeating non-random layout. Same non-zero rule as _chunkRows.
    /// </summary>
    [SerializeField]
    private int _chunkCollumns;

    [Space]
    [SerializeField]
    private bool _randomize = true;

    #endregion Serialized Fields

    /// <summary>
    /// Exposes a static constant for chunk length.
    /// </summary>
    [HideInInspector]
    public static readonly int _chunkLength = 100;

    /// <summary>
    /// Exposes a static constant for chunk height.
    /// </summary>
    [HideInInspector]
    public static readonly int _chunkHeight = 100;

    private static readonly int _halfHeight = _chunkHeight / 2;
    private static readonly int _halfWidth = _chunkLength / 2;

    private Dictionary<Vector2Int, bool> _activatedConstructions = new Dictionary<Vector2Int, bool>();
    private Dictionary<Vector2Int, bool> _brokenBreakables = new Dictionary<Vector2Int, bool>();
    /// <summary>
    /// Exclusive upper bound for the per-session seed. Any seed below it leaves room to add two
    /// coordinates of the same magnitude without overflowing an int.
    /// </summary>
    private const int BASE_SEED = 647483647;
    private int _startChunkOffset;
    private int _randomSeed;
    private Dictionary<Vector2Int, ChunkController> chunkDict = new Dictionary<Vector2Int, ChunkController>();
    /// <summary>
    /// Vertical scale of chunks and their spacing. Stays 1 until PrepareGame derives it from the
    /// camera tilt.
    /// </summary>
    private float _yStretchFactor = 1f;

    /// <summary>
    /// Offsets of the eight neighbours around a chunk centre. PrepareGame rebuilds this array with
    /// the stretched vertical spacing.
    /// </summary>
    private Vector2Int[] _directions =
    {
        new Vector2Int(-_chunkLength, -_chunkHeight),
        new Vector2Int(-_chunkLength, 0),
        new Vector2Int(-_chunkLength, _chunkHeight),
        new Vector2Int(0, -_chunkHeight),
        new Vector2Int(0, _chunkHeight),
        new Vector2Int(_chunkLength, -_chunkHeight),
        new Vector2Int(_chunkLength, 0),
        new Vector2Int(_chunkLength, _chunkHeight),
    };

    /// <summary>
    /// Singleton instance for the ChunkManager.
    /// </summary>
    public static ChunkManager Instance { get; private set; }

    /// <summary>
    /// Number of shrines available.
    /// </summary>
    public int ShrineCount => _shrines.Count;

    /// <summary>
    /// Number of altars available.
    /// </summary>
    public int AltarCount => _altars.Count;

    /// <summary>
    /// Number of small constructions available.
    /// </summary>
    public int SmallConstructionCount => _constructions.Count;

    /// <summary>
    /// Number of breakables available.
    /// </summary>
    public int BreakableCount => _breakables.Count;

    /// <summary>
    /// Awake initializes the singleton instance and sets up random seed and offset.
    /// </summary>
    private void Awake()
    {
        // A second manager destroys itself and returns before touching Instance, so the first one
        // stays registered.
        if (Instance != null)
        {
            Log.PostError("Multiple Chunk managers active at the same time, destroying the latter.");
            Destroy(gameObject);
            return;
        }
        // Chosen once per Awake. Seeded lookups repeat for a given position within a session but
        // differ between sessions.
        _randomSeed = UnityEngine.Random.Range(0, BASE_SEED);
        Instance = this;
        // Shifts the non-random layout so each session starts at a different chunk prefab.
        _startChunkOffset = UnityEngine.Random.Range(0, _chunkReferences.Count);
    }

    /// <summary>
    /// Marks a construction as interacted or not.
    /// </summary>
    /// <param name="key">Key position of the construction.</param>
    /// <param name="value">Interaction state.</param>
    public void ModifyInteractedConstruction(Vector2Int key, bool value)
    {
        if (_activatedConstructions.ContainsKey(key))
        {
            _activatedConstructions[key] = value;
        }
        else
        {
            _activatedConstructions.Add(key, value);
        }
    }

    /// <summary>
    /// Checks if a construction has been interacted with.
    /// </summary>
    /// <param name="key">Key position.</param>
    /// <returns>True if interacted; otherwise, false.</returns>
    public bool GetInteractedConstruction(Vector2Int key)
    {
        // Unknown keys read as not interacted.
        return _activatedConstructions.ContainsKey(key) && _activatedConstructions[key];
    }

    /// <summary>
    /// Marks a breakable as broken or not.
    /// </summary>
    /// <param name="key">Key position.</param>
    /// <param name="value">Broken state.</param>
    public void ModifyBrokenBreakables(Vector2Int key, bool value)
    {
        if (_brokenBreakables.ContainsKey(key))
        {
            _brokenBreakables[key] = value;
        }
        else
        {
            _brokenBreakables.Add(key, value);
        }
    }

    /// <summary>
    /// Checks if a breakable has been marked as broken.
    /// </summary>
    /// <param name="key">Key position.</param>
    /// <returns>True if broken; otherwise, false.</returns>
    public bool GetBrokenBreakables(Vector2Int key)
    {
        // Unknown keys read as not broken.
        return _brokenBreakables.ContainsKey(key) && _brokenBreakables[key];
    }

    /// <summary>
    /// Generates a pseudo-random integer within a range using a seeded random based on the given position.
    /// </summary>
    /// <param name="position">Position to use for the seed.</param>
    /// <param name="min">Minimum value (inclusive).</param>
    /// <param name="max">Maximum value (exclusive).</param>
    /// <returns>Random integer.</returns>
    public int SeededRandomValue(Vector2Int position, int min = 0, int max = 100)
    {
        int seed = _randomSeed;

        // Coordinates larger in magnitude than the seed are subtracted rather than added. With the
        // seed below 647483647, two additions peak near 1.29 billion, inside the int range.
        if (position.x > _randomSeed || position.x < -_randomSeed)
        {
            seed -= position.x;
        }
        else
        {
            seed += position.x;
        }

        if (position.y > _randomSeed || position.y < -_randomSeed)
        {
            seed -= position.y;
        }
        else
        {
            seed += position.y;
        }

        // Equal positions give equal values for the whole session, because each call builds a
        // fresh generator from the same seed.
        System.Random random = new System.Random(seed);
        return random.Next(min, max);
    }

    /// <summary>
    /// Creates a seeded Random instance based on a given position.
    /// </summary>
    /// <param name="position">Position used to calculate the seed.</param>
    /// <returns>A seeded Random instance.</returns>
    public System.Random SeededRandom(Vector2Int position)
    {
        // Same seed derivation as SeededRandomValue, so both agree for a given position.
        int seed = _randomSeed;

        if (position.x > _randomSeed || position.x < -_randomSeed)
        {
            seed -= position.x;
        }
        else
        {
            seed += position.x;
        }

        if (position.y > _randomSeed || position.y < -_randomSeed)
        {
            seed -= position.y;
        }
        else
        {
            seed += position.y;
        }

        return new System.Random(seed);
    }

    /// <summary>
    /// Subscribes to game data events if available and adds the unlocked spawnables from the save data.
    /// </summary>
    private void Start()
    {
        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame += PrepareGame;
        }

        // Bit k of the saved value unlocks the entry with key k. For example, 5 (binary 101)
        // unlocks keys 0 and 2.
        if (SaveData.TryGetInt("ChunkSpawnables", out int unlockableSpawnablesKey))
        {
            foreach (KeyValuePair<int, Dictionary<EChunkSpawnables, PoolableObjectReference>> keyValuePair in _unlockableSpawnables)
            {
                if ((unlockableSpawnablesKey & (1 << keyValuePair.Key)) != 0)
                {
                    foreach (KeyValuePair<EChunkSpawnables, PoolableObjectReference> item in keyValuePair.Value)
                    {
                        // Unlocked items go after the serialized ones, so the indexes of the base
                        // items don't change.
                        switch (item.Key)
                        {
                            case EChunkSpawnables.Constructions:
                                _constructions.Add(item.Value);
                                break;
                            case EChunkSpawnables.Altars:
                                _altars.Add(item.Value);
                                break;
                            case EChunkSpawnables.Shrines:
                                _shrines.Add(item.Value);
                                break;
                            case EChunkSpawnables.Breakables:
                                _breakables.Add(item.Value);
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// OnDestroy cleans up the singleton instance and event subscriptions.
    /// </summary>
    private void OnDestroy()
    {
        // A rejected duplicate must not clear the live singleton.
        if (Instance == this)
        {
            Instance = null;
        }

        if (GameDataTouchpoint.Instance != null)
        {
            GameDataTouchpoint.Instance.OnPreStartGame -= PrepareGame;
        }
    }

    /// <summary>
    /// Prepares the game chunks based on camera settings and spawns the initial chunks.
    /// </summary>
    private void PrepareGame()
    {
        if (MainCamera.Instance != null)
        {
            // Ground seen at a tilt looks shorter, so chunks are stretched by 1/sin(tilt). A tilt
            // of 60 degrees gives about 1.1547.
            _yStretchFactor = 1 / Mathf.Sin(Mathf.Abs(MainCamera.Instance.CameraRotation) * Mathf.Deg2Rad);
            // With a chunk height of 100 this is 10^2, so the factor is rounded to two decimals:
            // 1.1547 becomes 1.15.
            float precisionScale = Mathf.Pow(10f, Mathf.Round(Mathf.Log10(_chunkHeight)));
            _yStretchFactor = Mathf.Round(_yStretchFactor * precisionScale) / precisionScale;

            // Must be rebuilt before any chunk is placed, since neighbour positions use the
            // stretched height. At 1.15 the vertical step is 115.
            _directions = new Vector2Int[]
            {
                new Vector2Int(-_chunkLength, (int)(-_chunkHeight * _yStretchFactor)),
                new Vector2Int(-_chunkLength, 0),
                new Vector2Int(-_chunkLength, (int)(_chunkHeight * _yStretchFactor)),
                new Vector2Int(0, (int)(-_chunkHeight * _yStretchFactor)),
                new Vector2Int(0, (int)(_chunkHeight * _yStretchFactor)),
                new Vector2Int(_chunkLength, (int)(-_chunkHeight * _yStretchFactor)),
                new Vector2Int(_chunkLength, 0),
                new Vector2Int(_chunkLength, (int)(_chunkHeight * _yStretchFactor)),
            };
            // The origin chunk is requested first. The refresh then fills in the ring around it.
            AddNewChunk(Vector2Int.zero);
            // Passing false forces the ring to be built even though the centre has not moved.
            RefreshChunks(Vector2Int.zero, false);
        }
    }

    #region GetSpawnables

    /// <summary>
    /// Retrieves a shrine reference by index.
    /// </summary>
    /// <param name="index">Index in the list.</param>
    /// <returns>Null if out of enough shrines</returns>
    public PoolableObjectReference GetShrine(int index)
    {
        // Indexes past the end return null. A negative index is not handled here.
        return _shrines.Count <= index ? null : _shrines[index];
    }

    /// <summary>
    /// Retrieves an altar reference by index.
    /// </summary>
    /// <param name="index">Index in the list.</param>
    /// <returns>Null if out of enough altars</returns>
    public PoolableObjectReference GetAltar(int index)
    {
        return _altars.Count <= index ? null : _altars[index];
    }

    /// <summary>
    /// Retrieves a small construction reference by index.
    /// </summary>
    /// <param name="index">Index in the list.</param>
    /// <returns>Null if out of enough constructions</returns>
    public PoolableObjectReference GetSmallConstruction(int index)
    {
        return _constructions.Count <= index ? null : _constructions[index];
    }

    /// <summary>
    /// Retrieves a breakable reference by index.
    /// </summary>
    /// <param name="index">Index in the list.</param>
    /// <returns>Null if out of enough breakables</returns>
    public PoolableObjectReference GetBreakable(int index)
    {
        return _breakables.Count <= index ? null : _breakables[index];
    }

    #endregion GetSpawnables

    /// <summary>
    /// Determines the central chunk position based on player position and old center.
    /// </summary>
    /// <param name="oldCenter">Previous chunk center.</param>
    /// <returns>New chunk center position.</returns>
    private Vector2Int GetPlayerCentralChunkPos(Vector2Int oldCenter)
    {
        if (Hero.Instance == null)
        {
            Log.PostError("No player to use for chunk generation");
            return Vector2Int.zero;
        }

        // Only the old centre and its eight neighbours are searched. The player must be refreshed
        // before crossing more than one chunk.
        Vector2Int newChunk = oldCenter;
        Vector2 playerPos = Hero.Instance.transform.position;

        if (ContainsPosition(newChunk, playerPos))
        {
            return newChunk;
        }

        for (int i = 0; i < _directions.Length; i++)
        {
            newChunk = oldCenter + _directions[i];
            if (ContainsPosition(newChunk, playerPos))
            {
                return newChunk;
            }
        }

        Log.PostError("Player is not on nearby tile");
        return Vector2Int.zero;
    }

    /// <summary>
    /// Checks if a position lies within the bounds of a chunk.
    /// </summary>
    /// <param name="chunk">Chunk center position.</param>
    /// <param name="position">Position to test.</param>
    /// <returns>True if contained; otherwise, false.</returns>
    private bool ContainsPosition(Vector2Int chunk, Vector2 position)
    {
        // The bounds are strict, so a point exactly on a shared edge belongs to no chunk.
        return position.x < chunk.x + _halfWidth && position.x > chunk.x - _halfWidth &&
               position.y < chunk.y + _halfHeight * _yStretchFactor && position.y > chunk.y - _halfHeight * _yStretchFactor;
    }

    /// <summary>
    /// Refreshes the chunks around the specified old center.
    /// Only proceeds when the center changes if onlyIfNew is true.
    /// </summary>
    /// <param name="oldCenter">Previous center position.</param>
    /// <param name="onlyIfNew">Whether to proceed only if the center has changed.</param>
    public void RefreshChunks(Vector2Int oldCenter, bool onlyIfNew = true)
    {
        Vector2Int newChunk = GetPlayerCentralChunkPos(oldCenter);
        // If the player is still in the same chunk, nothing is loaded or unloaded.
        if (onlyIfNew && newChunk == oldCenter)
        {
            return;
        }

        Vector2Int centerChunk = newChunk;
        List<Vector2Int> validChunkPositions = new List<Vector2Int>();

        validChunkPositions.Add(newChunk);
        if (chunkDict.ContainsKey(newChunk))
        {
            chunkDict[newChunk].gameObject.SetActive(true);
        }
        else
        {
            AddNewChunk(newChunk);
        }
        validChunkPositions.Add(newChunk);

        // Neighbour offsets come from the centre chunk, because newChunk is reused as a loop
        // variable.
        for (int direction = 0; direction < _directions.Length; direction++)
        {
            newChunk = centerChunk + _directions[direction];
            if (chunkDict.ContainsKey(newChunk))
            {
                chunkDict[newChunk].gameObject.SetActive(true);
            }
            else
            {
                AddNewChunk(newChunk);
            }
            validChunkPositions.Add(newChunk);
        }

        List<Vector2Int> toRemove = new List<Vector2Int>();
        // Every tracked chunk outside the 3x3 block around the centre is returned to the pool.
        foreach (KeyValuePair<Vector2Int, ChunkController> chunk in chunkDict)
        {
            if (!validChunkPositions.Contains(chunk.Key))
            {
                chunk.Value.ManuallyInitialized.SoftDestroy();
                toRemove.Add(chunk.Key);
            }
        }

        // Removal is done after the loop, because changing a Dictionary while enumerating it
        // throws.
        foreach (Vector2Int key in toRemove)
        {
            chunkDict.Remove(key);
        }
    }

    /// <summary>
    /// Computes an index for selecting a chunk reference based on position.
    /// </summary>
    /// <param name="position">Position for index calculation.</param>
    /// <returns>Computed index.</returns>
    private int GetChunkIndex(Vector2Int position)
    {
        // Random picks ignore position, so a chunk reloaded at the same spot may get a different
        // prefab.
        if(_randomize)
        {
            return UnityEngine.Random.Range(0, _chunkReferences.Count);
        }

        // Converts world position into a grid cell. Chunk positions are exact multiples of the
        // spacing, so the division loses nothing.
        int xidx = position.x / _chunkLength;
        int yidx = position.y / (int)(_chunkHeight * _yStretchFactor);
        int res;

        // Wraps negative cells into the grid. With 4 columns, column -1 becomes 3.
        if (xidx < 0)
        {
            int n = xidx / _chunkCollumns + 1;
            xidx += n * _chunkCollumns;
        }
        if (yidx < 0)
        {
            int n = yidx / _chunkRows + 1;
            yidx += n * _chunkRows;
        }

        // Flattens the cell column by column. For example, with 3 rows and 4 columns, the cell at
        // position (250, -115) and factor 1.15 is column 2, row -1 wrapping to 2, giving 2*3+2 =
        // 8.
        xidx = (xidx % _chunkCollumns) * _chunkRows;
        yidx %= _chunkRows;

        res = (_startChunkOffset + yidx + xidx) % _chunkReferences.Count;
        if (Mathf.Sign(res) == -1)
        {
            res += _chunkReferences.Count * (res / _chunkReferences.Count + 1);
        }

        return res;
    }

    /// <summary>
    /// Requests a new chunk to be added at a given position.
    /// </summary>
    /// <param name="chunkPos">Position for the new chunk.</param>
    private void AddNewChunk(Vector2Int chunkPos)
    {
        // The last context argument is true only for the origin chunk. Scale (1, factor) matches
        // the stretched spacing.
        PooledObjects.Instance.AcquireObject(_chunkReferences[GetChunkIndex(chunkPos)], new MapChunkContext(gameObject, chunkPos, Quaternion.identity, new Vector2(1, _yStretchFactor), transform, chunkPos == Vector2Int.zero), OnChunkAquired);
    }

    /// <summary>
    /// Handles the acquisition of a new chunk from the pool, adding or updating its dictionary entry.
    /// </summary>
    /// <param name="chunk">The acquired chunk.</param>
    private void OnChunkAquired(ManuallyInitialized chunk)
    {
        // Relies on the chunk sitting at the integral position it was requested for, so the
        // truncated coordinates rebuild the same key.
        Vector2Int chunkId = new Vector2Int((int)chunk.transform.position.x, (int)chunk.transform.position.y);
        // The pool calls back later, so two requests for one position can both complete. The
        // newcomer goes back to the pool and the tracked chunk is kept.
        if (chunkDict.ContainsKey(chunkId))
        {
            chunkDict[chunkId].gameObject.SetActive(true);
            chunk.SoftDestroy();
        }
        else if (chunk.TryGetComponent(out ChunkController chunkController))
        {
            chunkDict.Add(chunkId, chunkController);
        }
    }
}
