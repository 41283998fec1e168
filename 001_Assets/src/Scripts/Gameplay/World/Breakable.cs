/*
 * Shows a breakable object whose broken state ChunkManager remembers under a grid key, so
 * initializing it again at the same spot restores it either intact or already broken. Initialize
 * picks the state and hooks Health.OnDeath only for intact objects; OnDeath records the break,
 * counts it in statistics and swaps to the broken look; Cleanup writes the current state back and
 * hides the renderer. Cleanup unsubscribes the handler Initialize added, so a reused object does
 * not accumulate handlers as long as the two calls alternate.
 */
using UnityEngine;

[RequireComponent(typeof(Health), typeof(Collider2D))]
public class Breakable : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer _renderer;
    [SerializeField]
    private Sprite _completeSprite;
    [SerializeField]
    private Sprite _brokenSprite;
    [SerializeField]
    private ScaleWithBeatTween _scaleTween;

    private Vector2Int _gridPosition = Vector2Int.zero;
    private Health _health;
    private Collider2D _collider;

    /// <summary>
    /// Intact objects sort on WorldObjects at order 0; broken ones drop to GroundPlane at order 2.
    /// </summary>
    private const string ENABLED_LAYER = "WorldObjects";
    private const int ENABLED_LAYER_ORDER = 0;
    private const string DISABLED_LAYER = "GroundPlane";
    private const int DISABLED_LAYER_ORDER = 2;
    private const int GRID_POS_MODIFIER = 10;

    private void Awake()
    {
        if(_health == null)
        {
            _health = GetComponent<Health>();
        }

        if(_collider == null)
        {
            _collider = GetComponent<Collider2D>();
        }
    }

    public void Initialize()
    {
        // Position times 10, truncated toward zero: x = 1.27 gives 12, so objects closer than a
        // tenth of a unit can share a key.
        _gridPosition = new Vector2Int((int)(transform.position.x * GRID_POS_MODIFIER), (int)(transform.position.y * GRID_POS_MODIFIER));
        if(_health == null)
        {
            _health = GetComponent<Health>();
        }
        if(ChunkManager.Instance != null && ChunkManager.Instance.GetBrokenBreakables(_gridPosition))
        {
            _renderer.sprite = _brokenSprite;
            _renderer.sortingLayerName = DISABLED_LAYER;
            _renderer.sortingOrder = DISABLED_LAYER_ORDER;
            // OnDeath is not subscribed in this branch, so this damage does not run this
            // component's handler and does not record the break or statistic again.
            _health.Initialize(false);
            _health.TakeDamage(new DamageData()
            {
                PhysicalDamage = 1000
            });
            _collider.enabled = false;
            if (_scaleTween != null)
            {
                _scaleTween.StopTween(true);
            }
        }
        else
        {
            _renderer.sprite = _completeSprite;
            _renderer.sortingLayerName = ENABLED_LAYER;
            _renderer.sortingOrder = ENABLED_LAYER_ORDER;
            _collider.enabled = true;
            if (_health != null)
            {
                _health.Initialize(false);
                _health.OnDeath += OnDeath;
            }
            if (_scaleTween != null)
            {
                _scaleTween.StartTween(true);
            }
        }

        _renderer.enabled = true;
    }

    private void OnDeath(GameObject lastOrigin)
    {
        if(ChunkManager.Instance != null && _health != null)
        {
            ChunkManager.Instance.ModifyBrokenBreakables(_gridPosition, true);
            StatisticsHelper.AddInt("BreakablesBroken", 1, true);
            _health.OnDeath -= OnDeath;
        }
        _collider.enabled = false;
        if(_scaleTween != null)
        {
            _scaleTween.StopTween();
        }
        _renderer.sprite = _brokenSprite;
        _renderer.sortingLayerName = DISABLED_LAYER;
        _renderer.sortingOrder = DISABLED_LAYER_ORDER;
    }

    private void OnDestroy()
    {
        if(_health != null)
        {
            _health.OnDeath -= OnDeath;
        }
    }

    public void Cleanup()
    {
        if(ChunkManager.Instance != null && _health != null)
        {
            // Stores broken as true when health is at or below zero, otherwise false, so the saved
            // state follows the current health.
            ChunkManager.Instance.ModifyBrokenBreakables(_gridPosition, _health.CurrentHealth <= 0);
        }
        if(_renderer != null)
        {
            _renderer.enabled = false;
        }
        if(_health != null)
        {
            _health.OnDeath -= OnDeath;
        }
    }
}
