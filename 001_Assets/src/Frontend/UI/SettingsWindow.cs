/*
 * Holds display settings until the player confirms them, while volume changes go straight to
 * LoadAndApplySettings. A vsync, resolution or window mode change replaces that setting's pending
 * apply action. On its first change since ClearActions it also records a revert action holding the
 * earlier value. ApplyBufferedActions runs the pending actions and RevertBufferedActions restores
 * the recorded values. ClearActions empties both dictionaries so the next change sets a new
 * baseline.
 */
using System;
using System.Collections.Generic;
using Peldedex.UI;
using Peldedex.UserSettings;
using TMPro;
using UnityEngine;

public class SettingsWindow : UIWindow
{
	[Header("Audio Settings")]
	[SerializeField]
	private SettingsScriptableEvent<int> _masterVolume;

	[SerializeField]
	private SettingsScriptableEvent<int> _musicVolume;

	[SerializeField]
	private SettingsScriptableEvent<int> _effectsVolume;

	[SerializeField]
	private SettingsScriptableEvent<int> _UIVolume;

	[Header("Visual Settings")]
	[SerializeField]
	private SettingsScriptableEvent<bool> _vSync;

	[SerializeField]
	private SettingsScriptableEvent<int> _resolution;

	[SerializeField]
	private SettingsScriptableEvent<int> _windowMode;

	/// <summary>
	/// One pending action per setting; the key keeps only the latest choice.
	/// </summary>
	private Dictionary<EBufferedAction, Action> _actionsWaitingForApply = new Dictionary<EBufferedAction, Action>();

	/// <summary>
	/// At most one entry per setting, so reverting returns to the value before the first change;
	/// e.g. vsync on, off, on reverts to the original.
	/// </summary>
	private Dictionary<EBufferedAction, Action> _revertActions = new Dictionary<EBufferedAction, Action>();

	private void Start()
	{
		_masterVolume.OnSettingUpdated += LoadAndApplySettings.OnMasterVolumeChanged;
		_musicVolume.OnSettingUpdated += LoadAndApplySettings.OnMusicVolumeChanged;
		_effectsVolume.OnSettingUpdated += LoadAndApplySettings.OnEffectsVolumeChanged;
		_UIVolume.OnSettingUpdated += LoadAndApplySettings.OnUIVolumeChanged;
		_vSync.OnSettingUpdated += OnVSyncChanged;
		_resolution.OnSettingUpdated += OnResolutionChanged;
		_windowMode.OnSettingUpdated += OnWindowModeChanged;
	}

	private void OnDestroy()
	{
		_masterVolume.OnSettingUpdated -= LoadAndApplySettings.OnMasterVolumeChanged;
		_musicVolume.OnSettingUpdated -= LoadAndApplySettings.OnMusicVolumeChanged;
		_effectsVolume.OnSettingUpdated -= LoadAndApplySettings.OnEffectsVolumeChanged;
		_UIVolume.OnSettingUpdated -= LoadAndApplySettings.OnUIVolumeChanged;
		_vSync.OnSettingUpdated -= OnVSyncChanged;
		_resolution.OnSettingUpdated -= OnResolutionChanged;
		_windowMode.OnSettingUpdated -= OnWindowModeChanged;
	}

	private void OnVSyncChanged(bool isOn)
	{
		// Removing first keeps the Add below from throwing on a repeated change.
		if (_actionsWaitingForApply.ContainsKey(EBufferedAction.VSync))
		{
			_actionsWaitingForApply.Remove(EBufferedAction.VSync);
		}
		if (!_revertActions.ContainsKey(EBufferedAction.VSync))
		{
			// The earlier value is captured in the closure only at the first change after a clear.
			bool oldValue = _vSync.CurrentValue;
			_revertActions.Add(EBufferedAction.VSync, delegate
			{
				_vSync.CurrentValue = oldValue;
				LoadAndApplySettings.SetVsync(oldValue);
			});
		}
		_actionsWaitingForApply.Add(EBufferedAction.VSync, delegate
		{
			LoadAndApplySettings.SetVsync(isOn);
		});
	}

	private void OnResolutionChanged(int resolution)
	{
		if (_actionsWaitingForApply.ContainsKey(EBufferedAction.Resolution))
		{
			_actionsWaitingForApply.Remove(EBufferedAction.Resolution);
		}
		if (!_revertActions.ContainsKey(EBufferedAction.Resolution))
		{
			int oldValue = _resolution.CurrentValue;
			_revertActions.Add(EBufferedAction.Resolution, delegate
			{
				_resolution.CurrentValue = oldValue;
				Vector2Int vector2Int = LoadAndApplySettings.ResolutionSettingToWidthHeight(oldValue);
				LoadAndApplySettings.SetResolutionAndWindowMode(WindowMode(_windowMode.CurrentValue), vector2Int.x, vector2Int.y);
			});
		}
		// Width and height are fixed now, but the window mode is read when the action runs, so a
		// later window mode change is picked up at apply time.
		Vector2Int widthHeight = LoadAndApplySettings.ResolutionSettingToWidthHeight(resolution);
		_actionsWaitingForApply.Add(EBufferedAction.Resolution, delegate
		{
			LoadAndApplySettings.SetResolutionAndWindowMode(WindowMode(_windowMode.CurrentValue), widthHeight.x, widthHeight.y);
		});
	}

	private void OnWindowModeChanged(int windowMode)
	{
		if (_actionsWaitingForApply.ContainsKey(EBufferedAction.WindowMode))
		{
			_actionsWaitingForApply.Remove(EBufferedAction.WindowMode);
		}
		if (!_revertActions.ContainsKey(EBufferedAction.WindowMode))
		{
			int oldValue = _windowMode.CurrentValue;
			_revertActions.Add(EBufferedAction.WindowMode, delegate
			{
				_windowMode.CurrentValue = oldValue;
				FullScreenMode screenMode = WindowMode(oldValue);
				Vector2Int vector2Int = LoadAndApplySettings.ResolutionSettingToWidthHeight(_resolution.CurrentValue);
				LoadAndApplySettings.SetResolutionAndWindowMode(screenMode, vector2Int.x, vector2Int.y);
			});
		}
		FullScreenMode screenMode = WindowMode(windowMode);
		// The resolution is read now, so this action uses the resolution current at the time of
		// the change, not at apply time.
		Vector2Int widthHeight = LoadAndApplySettings.ResolutionSettingToWidthHeight(_resolution.CurrentValue);
		_actionsWaitingForApply.Add(EBufferedAction.WindowMode, delegate
		{
			LoadAndApplySettings.SetResolutionAndWindowMode(screenMode, widthHeight.x, widthHeight.y);
		});
	}

	/// <summary>
	/// Casts the stored int straight to Unity's FullScreenMode, so the setting values must follow
	/// that enum's numbering.
	/// </summary>
	private FullScreenMode WindowMode(int resolution)
	{
		return (FullScreenMode)resolution;
	}

	/// <summary>
	/// Reverting leaves the pending actions in place; ClearActions is needed after it, or a later
	/// apply would run them again.
	/// </summary>
	public void RevertBufferedActions()
	{
		foreach (KeyValuePair<EBufferedAction, Action> revertAction in _revertActions)
		{
			revertAction.Value?.Invoke();
		}
	}

	public void ApplyBufferedActions()
	{
		foreach (KeyValuePair<EBufferedAction, Action> item in _actionsWaitingForApply)
		{
			item.Value?.Invoke();
		}
	}

	public void ClearActions()
	{
		_revertActions.Clear();
		_actionsWaitingForApply.Clear();
	}
}
