/*
 * Makes the UIButton on this object toggle the first FeedbackForm found in the scene. The lookup
 * runs in Start, after every Awake has run. With no form found, nothing is wired. The listener is
 * removed on destroy.
 */
using AeLa.EasyFeedback;
using Peldedex.UI;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class OpenFeedbackButton : MonoBehaviour
{
    private UIButton _linkedButton;
    private FeedbackForm _feedbackForm;

    private void Awake()
    {
        _linkedButton = GetComponent<UIButton>();
    }

    private void Start()
    {
        _feedbackForm = FindObjectOfType<FeedbackForm>();
        if (_feedbackForm != null)
            _linkedButton.OnPressed.AddListener(_feedbackForm.Toggle);
    }


    private void OnDestroy()
    {
        if (_linkedButton != null && _feedbackForm != null)
            _linkedButton.OnPressed.RemoveListener(_feedbackForm.Toggle);
    }
}
