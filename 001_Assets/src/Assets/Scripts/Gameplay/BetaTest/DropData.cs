/*
 * Serializable drop settings: a drop type, a spawn chance and a random spawn offset. DropDataInt
 * adds an integer value range on top, and LuckDropData adds a luck flag on top of that. Each
 * level's copy constructor copies its own fields and chains to the base one.
 */
using UnityEngine;
[System.Serializable]
public class DropData
{
    public EDropType DropType;
    [Header("SpawnPosition")]
    [SerializeField] protected Vector2 _minPositionOffset;
    [SerializeField] protected Vector2 _maxPositionOffset;
    
    [Header("Chance"), Range(0f, 1f)]
    [SerializeField] protected float _chance = 1f;

    /// <summary>
    /// Rolls a new random number on every read, so two reads can disagree; a chance of 0 never
    /// passes.
    /// </summary>
    public bool CheckSpawnChance { get => Random.Range(0f, 1f) < _chance; }
    public float SpawnChance { get => _chance; }
    public Vector3 PositionOffset { get
        {
            // Each axis of a random unit-circle point is mapped from -1..1 to 0..1 and used to
            // lerp between the min and max offsets, so results fill an ellipse inside that box.
            // With min (-2,0), max (2,4) and point (0.5,-1), x gets t=0.75 and becomes 1, and y
            // gets t=0 and becomes 0.
            Vector3 result = (Vector3)Random.insideUnitCircle;
            result.x = Mathf.LerpUnclamped(_minPositionOffset.x, _maxPositionOffset.x, (result.x + 1f) * 0.5f);
            result.y = Mathf.LerpUnclamped(_minPositionOffset.y, _maxPositionOffset.y, (result.y + 1f) * 0.5f);
            result.z = 0;
            return result;
        } }

    public DropData(DropData other)
    {
        _minPositionOffset = other._minPositionOffset;
        _maxPositionOffset = other._maxPositionOffset;
        _chance = other._chance;
        DropType = other.DropType;
    }
}

[System.Serializable]
public class LuckDropData : DropDataInt
{
    [Space]
    [SerializeField] private bool _usesLuck;
    public LuckDropData(LuckDropData other) : base(other)
    {
        _usesLuck = other._usesLuck;
    }

    public bool UsesLuck { get => _usesLuck; }
}

[System.Serializable]
public class DropDataInt : DropData
{
    [Header("Value")]
    [SerializeField] private int _minimumValue = 1;
    [SerializeField] private int _maximumValue = 2;

    public int MinimumValue { get => _minimumValue; }
    public int MaximumValue { get => _maximumValue; }
    public DropDataInt(DropDataInt other) : base(other)
    {
        _minimumValue = other._minimumValue;
        _maximumValue = other._maximumValue;
    }

    public void SetMinValue(int value)
    {
        _minimumValue = value;
    }

    public void SetMaxValue(int value)
    {
        _maximumValue = value;
    }

    /// <summary>
    /// Unity's integer Random.Range excludes its max, so the +1 makes _maximumValue reachable: with
    /// 1 and 2 the result is 1 or 2.
    /// </summary>
    public int AmountValue { get => Random.Range(_minimumValue, _maximumValue+1); }
}
