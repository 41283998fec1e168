/*
 * Binds input actions to toggle, show or hide the FeedbackForm on the same GameObject, and freezes
 * time while the form is open in-game. Actions are subscribed and enabled in OnEnable, then
 * unsubscribed and disabled in OnDisable; unset references are skipped. Opening saves a time scale
 * of 1, or 0 if PaceController is paused, and sets Time.timeScale to 0; closing restores the saved
 * value. Toggle and show do nothing unless SceneLoader's state is Complete or the enum's default.
 */
using UnityEngine;
using AeLa.EasyFeedback;
using UnityEngine.InputSystem;
using AeLa.EasyFeedback.FormInput;

public class OpenFeedbackForm : MonoBehaviour, IToggleFormInput
{
    [Tooltip("Input used to toggle the feedback form")]
    public InputActionReference Toggle;
    [Tooltip("Input used to show the feedback form")]
    public InputActionReference Show;
    [Tooltip("Input used to hide the feedback form")]
    public InputActionReference Hide;

    /// <summary>
    /// Shows the Toggle binding's display string, falling back to Show's, and null when neither is
    /// set.
    /// </summary>
    public string Descriptor => Toggle && Toggle.action != null
        ? Toggle.action.GetBindingDisplayString()
        : Show && Show.action != null
        ? Show.action.GetBindingDisplayString()
            : null;

    private FeedbackForm form;

    private void OnEnable()
    {
        form = GetComponent<FeedbackForm>();

        EnableAction(Toggle, OnToggle);
        EnableAction(Show, OnOpen);
        EnableAction(Hide, OnClose);
    }
    private void OnDisable()
    {
        DisableAction(Toggle, OnToggle);
        DisableAction(Show, OnOpen);
        DisableAction(Hide, OnClose);
    }

    private void EnableAction(InputActionReference action, System.Action<InputAction.CallbackContext> callback)
    {
        if (action?.action == null) return;
        action.action.performed += callback;
        action.action.Enable();
    }
    private void DisableAction(InputActionReference action, System.Action<InputAction.CallbackContext> callback)
    {
        if (action?.action == null) return;
        action.action.performed -= callback;
        action.action.Disable();
    }

    private float _storedTimescale = 1.0f;

    private void OnToggle(InputAction.CallbackContext ctx)
    {
        // Returns early during loading, so neither the time scale nor the form changes.
        if (SceneLoader.CurrentLoadingState is not (EInitializationStep.Complete or default(EInitializationStep))) return;
        if(GameDataTouchpoint.Instance != null && !GameDataTouchpoint.Instance.IsPreGame)
        {
            // An open form is about to close, so the saved scale is restored. The saved value is 1
            // or 0, not the prior timeScale; a scale of 0.5 before opening comes back as 1.
            if (form.IsOpen)
            {
                Time.timeScale = _storedTimescale;
            }
            else
            {
                _storedTimescale = PaceController.Instance == null || !PaceController.Instance.IsPaused ? 1 : 0;
                Time.timeScale = 0.0f;
            }
        }

        if (SceneLoader.CurrentLoadingState is EInitializationStep.Complete or default(EInitializationStep))
            form.Toggle();

    }
    private void OnOpen(InputAction.CallbackContext ctx)
    {
        if (SceneLoader.CurrentLoadingState is not (EInitializationStep.Complete or default(EInitializationStep))) return;
        // Only acts while the form is closed, so a repeated Show neither re-saves nor re-freezes.
        if (!form.IsOpen)
        {
            if (GameDataTouchpoint.Instance != null && !GameDataTouchpoint.Instance.IsPreGame)
            {
                _storedTimescale = PaceController.Instance == null || !PaceController.Instance.IsPaused ? 1 : 0;
                Time.timeScale = 0.0f;
            }
            
            if (SceneLoader.CurrentLoadingState is EInitializationStep.Complete or default(EInitializationStep))
                form.Show();
        }
    }

    /// <summary>
    /// Restores the saved time scale without hiding the form. The input handler below calls it
    /// before Hide.
    /// </summary>
    public void OnClose()
    {
        if (GameDataTouchpoint.Instance != null && !GameDataTouchpoint.Instance.IsPreGame)
        {
            Time.timeScale = _storedTimescale;
        }
    }

    private void OnClose(InputAction.CallbackContext ctx)
    {
        // Hide acts only on an open form, so the time scale is not reset while the form is already
        // closed.
        if (form.IsOpen)
        {
            OnClose();
            if (SceneLoader.CurrentLoadingState is EInitializationStep.Complete or default(EInitializationStep))
                form.Hide();
        }
    }
}
