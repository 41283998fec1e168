/*
 * A tutorial helper that spawns single enemies and experience drops at a set distance from the
 * hero, either in a random direction or toward _biasPosition. Enemies come from the object pool
 * with an EnemyContext and are handed to EnemySpawner.Instance.OnEnemySpawned. Experience drops go
 * through DropSpawner using _expDropData.
 */
using UnityEngine;

public class TutorialSpawner : MonoBehaviour
{
    public delegate void OnEnemyDiedEvent(Enemy enemy);
    [HideInInspector] public OnEnemyDiedEvent OnEnemyDestroyed;
    [HideInInspector] public OnEnemyDiedEvent OnEnemyKilled;

    [SerializeField] private EnemySpawn _immobileEnemySpawn;
    [Space, SerializeField] private EnemySpawn _genericEnemySpawn;
    [Space, SerializeField] private DropDataInt _expDropData;
    [SerializeField] private Transform _biasPosition;
    /// <summary>
    /// This value is compared against a squared distance, which avoids a square root; the default
    /// of 4 means the bias applies once the hero is more than 2 units from _biasPosition.
    /// </summary>
    [Space, SerializeField] private float _distanceSquaredToActivateBias = 4f;

    public void SpawnImmoblileEnemy(float spawnDistance)
    {
        // The immobile enemy uses the biased position, while SpawnEnemy below uses a random
        // direction.
        if(MainCamera.Instance != null && EnemySpawner.Instance != null && PooledObjects.Instance != null)
        {
            EnemyContext contextImmobile = new(gameObject,
                GetPositionAtDistanceBiased(spawnDistance),
                MainCamera.Instance.CameraRotationQuaternion,
                transform,
                Hero.Instance.transform);

            EnemySpawn enemySpawn = _immobileEnemySpawn;
            PooledObjects.Instance.AcquireObject(enemySpawn.PooledEnemy, contextImmobile, EnemySpawner.Instance.OnEnemySpawned);
        }
    }

    public void SpawnEnemy(float spawnDistance)
    {
        if (MainCamera.Instance != null && EnemySpawner.Instance != null && PooledObjects.Instance != null)
        {
            EnemyContext contextGeneric = new(gameObject,
                GetPositionAtDistance(spawnDistance),
                MainCamera.Instance.CameraRotationQuaternion,
                transform,
                Hero.Instance.transform);

            EnemySpawn enemySpawn = _genericEnemySpawn;
            PooledObjects.Instance.AcquireObject(enemySpawn.PooledEnemy, contextGeneric, EnemySpawner.Instance.OnEnemySpawned);
        }
    }

    public void SpawnExp(float spawnDistance)
    {
        if (DropSpawner.Instance != null)
        {
            DropSpawner.Instance.SpawnWithoutChance(GetPositionAtDistanceBiased(spawnDistance), _expDropData);
        }

    }

    private Vector2 GetPositionAtDistance(float spawnDistance)
    {
        if (Hero.Instance != null)
        {
            // Picks a point on a circle of radius spawnDistance around the hero: an angle of π/2
            // with distance 5 gives hero + (0, 5). Without a hero, the world origin is returned.
            float randomAngle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            return new Vector2(Mathf.Cos(randomAngle) * spawnDistance, Mathf.Sin(randomAngle) * spawnDistance) + (Vector2)Hero.Instance.transform.position;
        }
        else
        {
            return Vector2.zero;
        }
    }

    private Vector2 GetPositionAtDistanceBiased(float spawnDistance)
    {
        if(_biasPosition != null)
        {
            Vector2 delta = (Vector2)(_biasPosition.position - Hero.Instance.transform.position);

            // Beyond the threshold, the spawn sits spawnDistance along the direction to the bias
            // point: a bias point 10 units right of the hero with distance 3 gives hero + (3, 0).
            // If the hero is closer than that, or no bias point is set, the random-direction
            // position is used.
            if (delta.sqrMagnitude > _distanceSquaredToActivateBias)
            {
                delta.Normalize();
                return delta * spawnDistance + (Vector2)Hero.Instance.transform.position;
            }

        }

        return GetPositionAtDistance(spawnDistance);
    }
}
