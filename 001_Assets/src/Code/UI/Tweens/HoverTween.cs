/*
 * Loops a transform back and forth along one local axis as an idle hover, using the direction,
 * offset and duration in TweenRectPopEventData. Enabling starts the loop. Disabling or StopTween
 * kills it and restores the local position captured when the loop began. OnEnable removes the
 * component when no hover object is assigned.
 */
using DG.Tweening;
using UnityEngine;

public class HoverTween : MonoBehaviour, ITween
{
    [SerializeField] private Transform _hoverObject = null;
    [SerializeField] private TweenRectPopEventData _tweenData;

    private Sequence _hoverSequence = null;
    private Vector3 _initialPosition = Vector3.zero;

    private void OnDisable()
    {
        if (_hoverSequence != null)
        {
            _hoverSequence.Kill();
            _hoverSequence = null;
            if (_hoverObject != null)
                _hoverObject.localPosition = _initialPosition;
        }
    }

    private void OnEnable()
    {
        if(_hoverObject == null)
        {
            Destroy(this);
            return;
        }

        StartTween();
    }

    private void StartHover()
    {
        // Returning while a loop exists keeps the captured start position from being overwritten
        // by a mid-tween one.
        if (_hoverSequence != null)
        {
            return;
        }

        if (_hoverObject == null)
        {
            _hoverObject = transform;
        }

        // Captured before any movement; OnDisable and StopTween restore this position.
        _initialPosition = _hoverObject.localPosition;
        _hoverSequence = DOTween.Sequence();
        switch(_tweenData.PopDirection)
        {
            case EDirection.Up:
            {
                // Each case moves out by TargetOffset and back. Example: Up from y 10 with offset
                // 5 and duration 0.3 goes to 15 in 0.3 s, then back to 10, a 0.6 s cycle. Other
                // EDirection values leave the sequence empty.
                _hoverSequence.Append(_hoverObject.DOLocalMoveY(_hoverObject.localPosition.y + _tweenData.TargetOffset, _tweenData.Duration));
                _hoverSequence.Append(_hoverObject.DOLocalMoveY(_hoverObject.localPosition.y, _tweenData.Duration));
                break;
            }
            case EDirection.Down:
            {
                _hoverSequence.Append(_hoverObject.DOLocalMoveY(_hoverObject.localPosition.y - _tweenData.TargetOffset, _tweenData.Duration));
                _hoverSequence.Append(_hoverObject.DOLocalMoveY(_hoverObject.localPosition.y, _tweenData.Duration));
                break;
            }
            case EDirection.Left:
            {
                _hoverSequence.Append(_hoverObject.DOLocalMoveX(_hoverObject.localPosition.x - _tweenData.TargetOffset, _tweenData.Duration));
                _hoverSequence.Append(_hoverObject.DOLocalMoveX(_hoverObject.localPosition.x, _tweenData.Duration));
                break;
            }
            case EDirection.Right:
            {
                _hoverSequence.Append(_hoverObject.DOLocalMoveX(_hoverObject.localPosition.x + _tweenData.TargetOffset, _tweenData.Duration));
                _hoverSequence.Append(_hoverObject.DOLocalMoveX(_hoverObject.localPosition.x, _tweenData.Duration));
                break;
            }
        }
        // -1 repeats the cycle until the sequence is killed.
        _hoverSequence.SetLoops(-1);
    }

    private void OnDestroy()
    {
        if (!GameState.IsInShutdown)
        {
            StopTween();
        }
    }

    public void StartTween()
    {
        if(_hoverSequence == null)
            StartHover();
    }

    public bool IsTweening()
    {
        return _hoverSequence != null;
    }

    public void StopTween()
    {
        if (_hoverSequence != null)
        {
            _hoverSequence.Kill();
            _hoverSequence = null;
        }

        // The position is restored even when no sequence was running.
        if (_hoverObject != null)
            _hoverObject.localPosition = _initialPosition;
    }
}
