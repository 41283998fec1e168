/*
 * Scrolls a text sideways inside its parent while hovered, so that text wider than the parent can
 * be read. After a start delay the text moves left by the amount it overflows, waits for a stop
 * delay, moves back, and repeats. OnHover starts this cycle, and OnUnhover stops it and snaps the
 * text back. Update moves through the waiting and scrolling flags as a small state machine.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class ScrollingText : MonoBehaviour
{
	[SerializeField]
	private RectTransform _parentRect;

	[SerializeField]
	private float _scrollSpeed = 50f;

	[SerializeField]
	private float _startDelay = 2f;

	[SerializeField]
	private float _stopDelay = 2f;

	private TMP_Text _scrollingText;

	private RectTransform _scrollingTransform;

	private Vector2 _startingAnchor;

	private float _targetXAnchor;

	private float _currentWaitTime;

	private bool _isWaitingStart;

	private bool _isWaitingStop;

	private bool _shouldScroll;

	private bool _shouldForwardScroll = true;

	private void Start()
	{
		_scrollingText = GetComponent<TMP_Text>();
		_scrollingTransform = _scrollingText.rectTransform;
		_startingAnchor = _scrollingTransform.anchoredPosition;
		float preferredWidth = _scrollingText.preferredWidth;
		float width = _parentRect.rect.width;
		if (preferredWidth > width)
		{
			// e.g. text 300 wide in a parent 200 wide, starting at x 0, targets -100; when the
			// text fits, the target keeps its default of 0.
			_targetXAnchor = _startingAnchor.x - (preferredWidth - width);
		}
	}

	private void Update()
	{
		if (_isWaitingStart || _isWaitingStop)
		{
			// One timer serves both waits; each transition resets it to 0.
			_currentWaitTime += Time.deltaTime;
			if (_isWaitingStart && _currentWaitTime >= _startDelay)
			{
				_isWaitingStart = false;
				_shouldScroll = true;
				_shouldForwardScroll = true;
				_currentWaitTime = 0f;
			}
			if (_isWaitingStop && _currentWaitTime >= _stopDelay)
			{
				_isWaitingStop = false;
				_shouldScroll = true;
				_shouldForwardScroll = false;
				_currentWaitTime = 0f;
			}
		}
		// A forward scroll heads for the overflow target, and a backward scroll heads for the
		// starting position.
		if (_shouldScroll && _shouldForwardScroll)
		{
			Scroll(_targetXAnchor);
		}
		else if (_shouldScroll && !_shouldForwardScroll)
		{
			Scroll(_startingAnchor.x);
		}
	}

	private void Scroll(float to)
	{
		Vector2 anchoredPosition = _scrollingTransform.anchoredPosition;
		// MoveTowards steps at most _scrollSpeed units per second and never overshoots, e.g. 50 ×
		// 0.02 s moves 1 unit per frame.
		anchoredPosition.x = Mathf.MoveTowards(anchoredPosition.x, to, _scrollSpeed * Time.deltaTime);
		_scrollingTransform.anchoredPosition = anchoredPosition;
		// On arrival the position is set exactly, the scroll stops, and the wait that fits the
		// direction begins: the stop delay after a forward scroll and the start delay after a
		// return.
		if (Mathf.Approximately(anchoredPosition.x, to))
		{
			_scrollingTransform.anchoredPosition = new Vector2(to, anchoredPosition.y);
			if (_shouldForwardScroll)
			{
				_isWaitingStop = true;
			}
			else
			{
				_isWaitingStart = true;
			}
			_shouldScroll = false;
		}
	}

	public void OnHover()
	{
		// Begins the cycle by waiting for the start delay; the text moves only after Update sees
		// that delay elapse.
		_isWaitingStart = true;
		_isWaitingStop = false;
	}

	public void OnUnhover()
	{
		// Clears every wait and scroll flag. Once Start has cached the transform, the text also
		// snaps back to where it started.
		_shouldScroll = false;
		_isWaitingStart = false;
		_isWaitingStop = false;
		if (_scrollingTransform != null)
		{
			_scrollingTransform.anchoredPosition = _startingAnchor;
		}
	}
}
