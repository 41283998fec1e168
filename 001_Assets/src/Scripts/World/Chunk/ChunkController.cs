/*
 * Sets up one pooled map chunk from a MapChunkContext and restores it for reuse. EarlyInitialize
 * parents and places the chunk, scales its ground collider, ground parents and environment layout,
 * shows either the spawn or the default center, then rolls a Random from ChunkManager per spawn
 * point to decide which breakables and constructions to acquire from PooledObjects. Acquired
 * objects come back through OnSpawn and are kept so SoftDestroy can soft-destroy them and divide
 * the scaling back out. A trigger exit by an object on the activation layer asks ChunkManager to
 * refresh chunks around this one.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using Random = System.Random;

[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(ManuallyInitialized))]
public class ChunkController : SerializedMonoBehaviour, IUseManualInitialization
{
    [SerializeField]
    private LayerMask _chunkActivationLayer = 0;
    [SerializeField]
    private List<ConstructionPoint> _constructionSpawnPoints = new();

    [Space]
    [SerializeField]
    private List<Transform> _breakableSpawnPoints = new();

    [Space]
    [SerializeField]
    private List<Transform> _groundParents = new();
    [Space]
    [SerializeField]
    private List<Transform> _environmentParents = new();
    [Space]
    [SerializeField]
    private GameObject _centerSpawnParent;
    [SerializeField]
    private GameObject _centerDefaultParent;

    public ManuallyInitialized ManuallyInitialized { get; private set; }

    /// <summary>
    /// _appliedContext keeps the context whose scale was applied, so SoftDestroy can undo exactly
    /// that scale.
    /// </summary>
    private BoxCollider2D _groundCollider;
    private MapChunkContext _appliedContext;
    private List<ManuallyInitialized> _spawnedObjects = new();


    /// <summary>
    /// Chances are thresholds against a roll in 0..99 and are cumulative: a shrine point rolling 6
    /// is past 4 but within 8, so it gets an altar.
    /// </summary>
    private const int BREAKABLE_SPAWN_CHANCE = 50;
    private const int SMALL_CONSTRUCTION_SPAWN_CHANCE = 10;
    private const int ALTAR_SPAWN_CHANCE = 8;
    private const int SHRINE_SPAWN_CHANCE = 4;
    private const int PERCENT_100 = 100;

    public void EarlyInitialize(InitializationContext context)
    {
        _groundCollider = GetComponent<BoxCollider2D>();

        if(context is MapChunkContext newContext)
        {
            transform.parent = newContext.Parent;
            transform.SetPositionAndRotation(newContext.Position, newContext.Rotation);
            // Scaling multiplies current values, so the collider, ground scales and environment
            // positions compound across uses unless SoftDestroy divides them back out first.
            _groundCollider.size *= newContext.Scale;
            _groundCollider.offset *= newContext.Scale;

            if(_centerDefaultParent != null)
            {
                _centerDefaultParent.SetActive(!newContext.IsSpawn);
            }
            if(_centerSpawnParent != null)
            {
                _centerSpawnParent.SetActive(newContext.IsSpawn);
            }

            foreach(var groundParent in _groundParents)
            {
                // Skips parents under the center object hidden for this chunk: the spawn center
                // when this is not a spawn chunk, the default center when it is.
                if(newContext.IsSpawn || _centerSpawnParent == null || _centerSpawnParent.transform != groundParent.parent)
                {
                    if(!newContext.IsSpawn || _centerDefaultParent == null || _centerDefaultParent.transform != groundParent.parent)
                    {
                        groundParent.localScale *= newContext.Scale;
                    }
                }
            }

            foreach(var environmentParent in _environmentParents)
            {
                if(newContext.IsSpawn || _centerSpawnParent == null || _centerSpawnParent.transform != environmentParent.parent)
                {
                    if(!newContext.IsSpawn || _centerDefaultParent == null || _centerDefaultParent.transform != environmentParent.parent)
                    {
                        // Environment children are spread by scaling their local positions, not
                        // their sizes, e.g. a child at (2, 1) with scale (1.5, 1) moves to (3, 1).
                        foreach(Transform item in environmentParent)
                        {
                            item.localPosition *= newContext.Scale;
                        }
                        
                    }
                }
            }

            _appliedContext = newContext;
        }

        var chunkManager = ChunkManager.Instance;
        foreach(var spawnPoint in _breakableSpawnPoints)
        {
            // Missing or inactive points are skipped, so deactivating a point removes it from
            // spawning.
            if(spawnPoint == null || !spawnPoint.gameObject.activeSelf)
            {
                continue;
            }

            // The world position is truncated to integers to get the Random from SeededRandom; the
            // same Random then also picks which breakable prefab to use.
            Vector2Int gridPos = new (
                (int)spawnPoint.position.x,
                (int)spawnPoint.position.y
            );
            var random = chunkManager.SeededRandom(gridPos);

            // Next(0, 100) returns 0..99, so the <= 50 test passes for 51 of the 100 values.
            if(random.Next(0, PERCENT_100) <= BREAKABLE_SPAWN_CHANCE)
            {
                SpawnBreakable(random,  spawnPoint);
            }
        }

        foreach(var constructionPoint in _constructionSpawnPoints)
        {
            if(constructionPoint == null || 
               constructionPoint.ConstructionPosition == null ||  
               !constructionPoint.ConstructionPosition.gameObject.activeSelf)
            {
                continue;
            }

            Vector2Int gridPos = new (
                (int)constructionPoint.ConstructionPosition.position.x,
                (int)constructionPoint.ConstructionPosition.position.y
            );
            var random = chunkManager.SeededRandom(gridPos);

            // One roll per point; the category sets the highest tier allowed, and lower tiers take
            // the remaining low rolls.
            int roll = random.Next(0, PERCENT_100);
            switch(constructionPoint.Category)
            {
                case EConstructionCategory.Invalid:
                    break;
                case EConstructionCategory.SmallConstruction:
                    if(roll > SMALL_CONSTRUCTION_SPAWN_CHANCE)
                    {
                        // This continue moves on to the next construction point, not just out of
                        // the switch.
                        continue;
                    }
                    // Whether ChunkManager recorded an interaction at this grid position is passed
                    // on in the construction's context.
                    SpawnSmallConstruction(random, ChunkManager.Instance.GetInteractedConstruction(gridPos), constructionPoint.ConstructionPosition);
                    break;
                case EConstructionCategory.Altar:
                    // Rolls 0..8 give an altar, 9..10 a small construction, higher rolls nothing.
                    if(roll <= ALTAR_SPAWN_CHANCE)
                    {
                        SpawnAltar(random, ChunkManager.Instance.GetInteractedConstruction(gridPos), constructionPoint.ConstructionPosition);
                    }
                    else if(roll <= SMALL_CONSTRUCTION_SPAWN_CHANCE)
                    {
                        SpawnSmallConstruction(random, ChunkManager.Instance.GetInteractedConstruction(gridPos), constructionPoint.ConstructionPosition);
                    }
                    break;
                case EConstructionCategory.Shrine:
                    // Rolls 0..4 give a shrine, 5..8 an altar, 9..10 a small construction.
                    if(roll <= SHRINE_SPAWN_CHANCE)
                    {
                        SpawnShrine(random, ChunkManager.Instance.GetInteractedConstruction(gridPos), constructionPoint.ConstructionPosition);
                    }
                    else if (roll <= ALTAR_SPAWN_CHANCE)
                    {
                        SpawnAltar(random, ChunkManager.Instance.GetInteractedConstruction(gridPos), constructionPoint.ConstructionPosition);
                    }
                    else if(roll <= SMALL_CONSTRUCTION_SPAWN_CHANCE)
                    {
                        SpawnSmallConstruction(random, ChunkManager.Instance.GetInteractedConstruction(gridPos), constructionPoint.ConstructionPosition);
                    }
                    break;
            }
        }
    }

    public void Initialize(InitializationContext context)
    {
        enabled = true;
    }

    public void LateInitialize(InitializationContext context)
    {
        
    }

    public void PrepareForUsage()
    {
        enabled = false;
    }

    public void SoftDestroy()
    {
        enabled = false;
        // Spawned objects are soft-destroyed first; the list is cleared at the end so the next use
        // starts empty.
        foreach(var item in _spawnedObjects)
        {
            if(item != null)
            {
                item.SoftDestroy();
            }
        }

        // Undo is skipped for a unit scale or a zero component, which would divide by zero; with
        // scale (2, 0.5) the inverse is (0.5, 2), returning sizes, scales and positions to their
        // values before EarlyInitialize.
        if(_appliedContext != null && _appliedContext.Scale != Vector2.one && _appliedContext.Scale.x != 0 && _appliedContext.Scale.y != 0)
        {
            Vector2 inverseScale = new (1 / _appliedContext.Scale.x, 1 / _appliedContext.Scale.y);
            _groundCollider.size *= inverseScale;
            _groundCollider.offset *= inverseScale;

            foreach(var groundParent in _groundParents)
            {
                // Same skip rules as EarlyInitialize, so exactly the transforms that were scaled
                // get the inverse.
                if(_appliedContext.IsSpawn || _centerSpawnParent == null || _centerSpawnParent.transform != groundParent.parent)
                {
                    if(!_appliedContext.IsSpawn || _centerDefaultParent == null || _centerDefaultParent.transform != groundParent.parent)
                    {
                        groundParent.localScale *= inverseScale;
                    }
                }
            }

            foreach(var environmentParent in _environmentParents)
            {
                if(_appliedContext.IsSpawn || _centerSpawnParent == null || _centerSpawnParent.transform != environmentParent.parent)
                {
                    if(!_appliedContext.IsSpawn || _centerDefaultParent == null || _centerDefaultParent.transform != environmentParent.parent)
                    {
                        foreach(Transform item in environmentParent)
                        {
                            item.localPosition *= inverseScale;
                        }
                        
                    }
                }
            }

            _appliedContext = null;
        }

        _spawnedObjects.Clear();
    }

    private void SpawnShrine(Random random, bool hasInteracted, Transform parent)
    {
        // Next(count) picks an index 0..count-1, or 0 when count is 0; a null reference spawns
        // nothing.
        var reference = ChunkManager.Instance.GetShrine(random.Next(ChunkManager.Instance.ShrineCount));
        if(reference != null)
        {
            PooledObjects.Instance.AcquireObject(reference, new ConstructionContext(
                gameObject,
                hasInteracted,
                parent
            ), OnSpawn);
        }
    }

    private void SpawnAltar(Random random, bool hasInteracted, Transform parent)
    {
        var reference = ChunkManager.Instance.GetAltar(random.Next(ChunkManager.Instance.AltarCount));
        if(reference != null)
        {
            PooledObjects.Instance.AcquireObject(reference, new ConstructionContext(
                gameObject, 
                hasInteracted,
                parent
            ), OnSpawn);
        }
    }

    private void SpawnSmallConstruction(Random random, bool hasInteracted, Transform parent)
    {
        var reference = ChunkManager.Instance.GetSmallConstruction(random.Next(ChunkManager.Instance.SmallConstructionCount));
        if(reference != null)
        {
            PooledObjects.Instance.AcquireObject(reference, new ConstructionContext(
                gameObject,
                hasInteracted,
                parent
            ), OnSpawn);
        }
    }

    private void SpawnBreakable(Random random, Transform parent)
    {
        // Breakables get a BreakableContext without the interaction flag that constructions
        // receive.
        var reference = ChunkManager.Instance.GetBreakable(random.Next(ChunkManager.Instance.BreakableCount));
        if(reference != null)
        {
            PooledObjects.Instance.AcquireObject(reference, new BreakableContext(gameObject, parent), OnSpawn);
        }
    }

    /// <summary>
    /// Registers each pooled object acquired for this chunk so SoftDestroy can soft-destroy it.
    /// </summary>
    private void OnSpawn(ManuallyInitialized spawnedObject)
    {
        _spawnedObjects.Add(spawnedObject);
    }

    private void Awake()
    {
        ManuallyInitialized = GetComponent<ManuallyInitialized>();
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        // Bit test of the colliding object's layer against the mask, e.g. layer 6 checks bit value
        // 64.
        if((_chunkActivationLayer & 1 << collision.gameObject.layer) != 0)
        {
            // The chunk's own position, truncated to integers, identifies it to RefreshChunks.
            Vector2Int gridPos = new (
                (int)transform.position.x,
                (int)transform.position.y
            );
            ChunkManager.Instance.RefreshChunks(gridPos, true);
        }
    }
}
