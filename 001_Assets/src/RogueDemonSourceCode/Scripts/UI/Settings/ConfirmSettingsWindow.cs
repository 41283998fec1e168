/*
 * Confirmation popup that applies the settings window's buffered changes on Initialize. It keeps
 * them when confirmed, and reverts them when cancelled or when the countdown runs out; either
 * choice closes the popup.
 */
using Peldedex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmSettingsWindow : UIWindow
{
    [SerializeField] private float _timeForCancel = 10f;
    [SerializeField] private UIButton _confirmButton = null;
    [SerializeField] private UIButton _cancelButton = null;
    [SerializeField] private TMP_Text _timeText = null;
    
    private SettingsWindow _settingsWindow;
    
    private void OnDestroy()
    {
        _confirmButton.OnPressed.RemoveListener(KeepChanges);
        _cancelButton.OnPressed.RemoveListener(RevertChanges);
    }

    private void Update()
    {
        // Unscaled time keeps the countdown running even when the time scale is zero.
        _timeForCancel -= Time.unscaledDeltaTime;
        if (_timeText != null)
            _timeText.text = " (" + ((int)_timeForCancel % 60).ToString() + ")";

        if (_timeForCancel <= 0)
            RevertChanges();
    }

    public void Initialize(SettingsWindow settingsWindow)
    {
        _settingsWindow = settingsWindow;
        _settingsWindow.ApplyBufferedActions();
        
        _confirmButton.OnPressed.AddListener(KeepChanges);
        _cancelButton.OnPressed.AddListener(RevertChanges);
    }
    
    private void KeepChanges()
    {
        _settingsWindow.ClearActions();
        Back(ECanvasType.Popup);
    }

    private void RevertChanges()
    {
        _settingsWindow.RevertBufferedActions();
        Back(ECanvasType.Popup);
    }
}
