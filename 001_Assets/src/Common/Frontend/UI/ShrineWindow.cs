/*
 * Fills the shrine window: each display gets one buff and a handler that reports its index through
 * the stored callback, extra displays are hidden, and the heading changes only when a term is
 * given.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using Peldedex.UI;
using UnityEngine;

public class ShrineWindow : UIWindow
{
	[SerializeField]
	private List<ShrineInformationDisplay> _informationDisplays = new List<ShrineInformationDisplay>();

	[SerializeField]
	private Localize _heading;

	private Action<int> _selectionCallback;

	public void Initialize(LocalizedString heading, List<InteractionBuff> buffs, Action<int> selectionCallback)
	{
		_selectionCallback = selectionCallback;
		if (_heading != null && (string)heading != null)
		{
			_heading.SetTerm(heading.mTerm);
		}
		int i = 0;
		int count = buffs.Count;
		for (int displayCount = _informationDisplays.Count; i < displayCount; i++)
		{
			if (i >= count)
			{
				_informationDisplays[i].Hide();
				continue;
			}
			// A per-iteration copy of i makes each handler report its own index instead of the
			// loop's final value.
			int linkedIndex = i;
			_informationDisplays[i].Initialize(buffs[i], delegate
			{
				_selectionCallback?.Invoke(linkedIndex);
			});
		}
	}
}
