/*
 * Decides on each call whether the boss fires a special attack and which one. A success chance
 * grows with every failed roll, and the pattern is picked at random from those not used recently.
 * EstimateAttack caches its roll so callers can check ahead, and TryAttack uses that cached roll
 * or rolls itself.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class MultiEnemyAttack : MonoBehaviour
{
    [Header("Attack Parameters"), SerializeField]
    private List<EnemyAttack> _attackPatterns = new List<EnemyAttack>();
    [SerializeField]
    private int _excludedPatterns = 1;
    [SerializeField]
    private float _chanceIncreaseOnFailVersion1 = 25f;
    [SerializeField]
    private float _chanceIncreaseOnFailVersion2 = 30f;

    [Header("SFX parameters"), SerializeField]
    private EventReference _onSpecialAttackSFX = default;

    private float _attackChance = 0;
    private Queue<EnemyAttack> _enemyAttackCooldownQueue = new Queue<EnemyAttack>();
    private EnemyAttack _selectedAttack = null;

    private bool _estimatedAttack = false;
    private bool _estimatedAttackResult = false;

    private const int FULL_PERCENT = 100;
    private const int CHANCE_DIFFICULTY_MAX = 1;

    public void Reset()
    {
        _attackChance = 0;
        _enemyAttackCooldownQueue.Clear();
    }

    public void ClearEstimate()
    {
        _estimatedAttack = false;
        _estimatedAttackResult = false;
    }

    public bool EstimateAttack(int difficulty)
    {
        if (_estimatedAttack)
        {
            return _estimatedAttackResult;
        }
        _estimatedAttack = true;

        // The chance starts at 0, so the first roll always fails. Each failure adds 25 or 30
        // (difficulty 1 or more), clamped to 100. With the default 25, the next roll succeeds 25%
        // of the time, then 50%, and so on.
        if (_attackChance == 0 || Random.Range(0f, FULL_PERCENT) >= _attackChance)
        {
            _attackChance += difficulty < CHANCE_DIFFICULTY_MAX ? _chanceIncreaseOnFailVersion1 : _chanceIncreaseOnFailVersion2;
            _attackChance = Mathf.Clamp(_attackChance, 0, FULL_PERCENT);
            _estimatedAttackResult = false;
            return _estimatedAttackResult;
        }

        _estimatedAttackResult = true;
        return _estimatedAttackResult;
    }

    public EnemyAttack SetNextAttack()
    {
        if (_selectedAttack == null)
        {
            // Integer Random.Range excludes its maximum. With 4 patterns and 1 excluded, amount is
            // 0 to 2, and the loop picks the first, second or third pattern not in the queue.
            int amount = Random.Range(0, _attackPatterns.Count - _enemyAttackCooldownQueue.Count);

            for (int i = 0, length = _attackPatterns.Count; i < length; i++)
            {
                if (!_enemyAttackCooldownQueue.Contains(_attackPatterns[i]))
                {
                    amount--;

                    if (amount < 0)
                    {
                        _selectedAttack = _attackPatterns[i];
                        // A pick resets the chance and joins the queue; the oldest entry leaves
                        // once the queue exceeds _excludedPatterns.
                        _attackChance = 0;
                        _enemyAttackCooldownQueue.Enqueue(_selectedAttack);

                        if (_enemyAttackCooldownQueue.Count > _excludedPatterns)
                        {
                            _enemyAttackCooldownQueue.Dequeue();
                        }

                        break;
                    }
                }
            }
        }

        return _selectedAttack;
    }

    public bool TryAttack(Transform target, int difficulty)
    {
        enabled = true;

        if (!_estimatedAttack)
        {
            EstimateAttack(difficulty);
        }
        _estimatedAttack = false;

        if (!_estimatedAttackResult)
        {
            _estimatedAttackResult = false;
            // Returns true whether or not an attack was started.
            return true;
        }
        _estimatedAttackResult = false;

        // Difficulty is always passed as 0 to the chosen attack.
        SetNextAttack().StartAttack(target, 0);
        
        if (!_onSpecialAttackSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(_onSpecialAttackSFX, transform.position);
        }

        _selectedAttack = null;
        return true;
    }
}
