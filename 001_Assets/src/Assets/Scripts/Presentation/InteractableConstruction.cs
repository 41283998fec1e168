/*
 * Runs a one-time interaction with a placed construction. A construction context sets the parent,
 * position, grid cell and whether the construction was already used, and that choice picks the
 * used or unused sprites. Two trigger colliders control what the hero sees in range: one shows a
 * name label, the other shows an input prompt and subscribes Interact to the player's interact
 * input. A successful interaction records the cell with ChunkManager, plays a sound, raises
 * OnInteract, updates statistics and swaps sprites in order of SwapDelay. SoftDestroy detaches the
 * object and writes its interacted state back to ChunkManager.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using I2.Loc;
using Peldedex.Logs;
using UnityEngine;

[System.Serializable]
public class InteractableVisual : System.IComparable<InteractableVisual>
{
    public SpriteRenderer Renderer;
    public Sprite InteractableSprite;
    public Sprite NonInteractableSprite;
    public float SwapDelay;
    
    /// <summary>
    /// Orders visuals by SwapDelay for List.Sort; a null other is treated as equal.
    /// </summary>
    public int CompareTo(InteractableVisual other)
    {
        if (other != null)
        {
            return SwapDelay.CompareTo(other.SwapDelay);
        }

        return 0; 
    }
}

public class InteractableConstruction : MonoBehaviour, IUseManualInitialization
{
    public bool HasInteracted { get; private set; }
    public LocalizedString InteractableName => _interactableName;

    public delegate void OnInteractEvent(Vector2Int Position);

    [Space]
    [Header("Visual")] 
    [SerializeField] private List<InteractableVisual> _interactableVisuals = new List<InteractableVisual>();
    [SerializeField] private LocalizedString _interactableName = null;
    [SerializeField] private LocalizedString _interactableResponse = null;
    [SerializeField] private float _interactedDescriptionDuration = 3f;
    
    // Event to report that it was interacted with
    public OnInteractEvent OnInteract;
    
    [SerializeField] private EConstructionCategory _constructionCategory;

    [Header("SFX")]
    [SerializeField]
    private EventReference _interactionSFX;

    [Space]
    [Header("UIVisuals")] 
    [SerializeField] private SpriteRenderer _minimapSpriteRenderer;
    [SerializeField] private Localize _textDisplay;
    [SerializeField] private FadeInAndOutImage _inputIcon;
    [SerializeField] private FadeInAndOutUIText _textOnOwnedCanvas;
    
    [Space]
    [Header("Colliders")] 
    [SerializeField] private EventCollider _interactionCollider;
    [SerializeField] private EventCollider _descriptionCollider;

    /// <summary>
    /// Cell key used for ChunkManager; it stays (0,0) unless a ConstructionContext was given.
    /// </summary>
    private Vector2Int _gridPosition = Vector2Int.zero;
    private Coroutine _interactRoutine;

    public void EarlyInitialize(InitializationContext context)
    {
        if (context is ConstructionContext constructionContext)
        {
            transform.SetParent(constructionContext.Parent);
            if (constructionContext.Parent != null)
                transform.position = constructionContext.Parent.position;
            
            HasInteracted = constructionContext.HasInteracted;
            // if the constructionContext has interacted the context is not the first instance of the chunk
            // we check if this interactable is already destroyed. Otherwise swap the sprite render to the non interactable version
            
            foreach (var visual in _interactableVisuals)
            {
                if (visual == null || visual.Renderer == null) continue;

                visual.Renderer.sprite = HasInteracted ? visual.NonInteractableSprite : visual.InteractableSprite;
            }

            if (_minimapSpriteRenderer != null)
                _minimapSpriteRenderer.enabled = !HasInteracted;

            // The int cast truncates toward zero, so position (3.7, -2.4) gives cell (3, -2).
            _gridPosition = new(((int)transform.position.x), ((int)transform.position.y));
        }

        // The label and prompt are hidden for every context type, including one that is not a
        // ConstructionContext.
        if (_textOnOwnedCanvas != null)
            _textOnOwnedCanvas.Hide();
        
        if (_inputIcon != null)
            _inputIcon.Hide();
    }
    
    public void Initialize(InitializationContext context) { }
    public void LateInitialize(InitializationContext context) { }
    public void PrepareForUsage() { }
    
    public void SoftDestroy()
    {
        transform.SetParent(null);

        if (InputDistributor.Instance != null)
            InputDistributor.Instance.OnPlayerInteractPerformed -= Interact;

        if (ChunkManager.Instance != null)
        {
            // Writes the current flag, so a construction that was never used is recorded as false.
            ChunkManager.Instance.ModifyInteractedConstruction(_gridPosition, HasInteracted);
        }


        if (_interactRoutine != null)
        {
            StopCoroutine(_interactRoutine);
            _interactRoutine = null;
        }
    }

    private void OnInteractionRangeEntered(Collider2D a)
    {
        if (HasInteracted)
            return;

        if (InputDistributor.Instance != null)
        {
            // Removing before adding keeps Interact subscribed at most once when the hero enters
            // range repeatedly.
            InputDistributor.Instance.OnPlayerInteractPerformed -= Interact;
            InputDistributor.Instance.OnPlayerInteractPerformed += Interact;
        }

        if (_inputIcon != null)
        {
            _inputIcon.SetActive(true);
            _inputIcon.FadeIn();
        }
    }
    
    private void OnInteractionRangeExited(Collider2D a)
    {
        // Leaving range unsubscribes, so input only reaches constructions the hero is currently
        // inside.
        if (InputDistributor.Instance != null)
            InputDistributor.Instance.OnPlayerInteractPerformed -= Interact;

        if (_inputIcon != null)
            _inputIcon.FadeOutAndHide();
    }

    private void OnDisplayRangeEntered(Collider2D a)
    {
        if (HasInteracted)
            return; 
        
        _textOnOwnedCanvas.SetText(_interactableName);
        _textOnOwnedCanvas.SetActive(true);
        _textOnOwnedCanvas.FadeIn();
    }
    
    private void OnDisplayRangeExited(Collider2D a)
    {
        _textOnOwnedCanvas.FadeOutAndDestroy();
    }

    private void Awake()
    {
        if (_interactionCollider != null)
        {
            _interactionCollider.OnTriggerEnter += OnInteractionRangeEntered;
            _interactionCollider.OnTriggerExit += OnInteractionRangeExited;
        }

        if (_descriptionCollider != null)
        {
            _descriptionCollider.OnTriggerEnter += OnDisplayRangeEntered;
            _descriptionCollider.OnTriggerExit += OnDisplayRangeExited;
        }
    }

    private void OnDestroy()
    {
        if (InputDistributor.Instance != null)
            InputDistributor.Instance.OnPlayerInteractPerformed -= Interact;

        if (_interactionCollider != null)
        {
            _interactionCollider.OnTriggerEnter -= OnInteractionRangeEntered;
            _interactionCollider.OnTriggerExit -= OnInteractionRangeExited;
        }

        if (_descriptionCollider != null)
        {
            _descriptionCollider.OnTriggerEnter -= OnDisplayRangeEntered;
            _descriptionCollider.OnTriggerExit -= OnDisplayRangeExited;
        }

        if (_interactRoutine != null)
            StopCoroutine(_interactRoutine);
    }

    protected virtual void OnTutorialClosed()
    {
        StatisticsHelper.SetInt("InteractableTutorialComplete", 1, true);
        
        // Shrines skip the resume call; every other category resumes the game before the
        // interaction starts.
        if (_constructionCategory != EConstructionCategory.Shrine)
            PaceController.Instance.ResumeGame();
        
        // Uses the same guard as Interact, so the interaction coroutine starts at most once.
        if (_interactRoutine == null)
            _interactRoutine = StartCoroutine(Internal_Interact());
    }

    protected virtual IEnumerator Internal_Interact()
    {
        // Setting the flag first makes later Interact calls return early while the sprites are
        // still swapping.
        HasInteracted = true;

        if (_inputIcon != null)
            _inputIcon.FadeOutAndHide();

        if (_minimapSpriteRenderer != null)
            _minimapSpriteRenderer.enabled = !HasInteracted;

        if (!_interactionSFX.IsNull)
            RuntimeManager.PlayOneShot(_interactionSFX, transform.position);

        // Records true right away, without waiting for SoftDestroy.
        if (ChunkManager.Instance != null)
            ChunkManager.Instance.ModifyInteractedConstruction(_gridPosition, true);
        OnInteract?.Invoke(_gridPosition);

        _textOnOwnedCanvas.FadeOutAndDestroy(_interactedDescriptionDuration, _interactableResponse);

        int visitIncrement = 1;
        // Categories not listed here add only to TotalInteractables.
        switch (_constructionCategory)
        {
            case EConstructionCategory.SmallConstruction:
                StatisticsHelper.AddInt("ConstructionsVisited", visitIncrement, true);
                break;
            case EConstructionCategory.Altar:
                StatisticsHelper.AddInt("AltarsVisited", visitIncrement, true);
                break;
            case EConstructionCategory.Shrine:
                StatisticsHelper.AddInt("ShrinesVisited", visitIncrement, true);
                break;
        }

        StatisticsHelper.AddInt("TotalInteractables", visitIncrement, true);

        // Sorts the list in place by SwapDelay, so each wait below is measured forward from the
        // previous swap.
        _interactableVisuals.Sort();

        float elapsedDelay = 0;
        foreach (var visual in _interactableVisuals)
        {
            if (visual == null || visual.Renderer == null) continue;

            // Waits only for the gap since the last swap. With delays 0.5, 0.5 and 1.2, it waits
            // 0.5 s, swaps two visuals, waits 0.7 s and swaps the third; a delay of 0 or less
            // swaps at once.
            if (visual.SwapDelay - elapsedDelay > 0)
            {
                yield return new WaitForSeconds(visual.SwapDelay - elapsedDelay);
                elapsedDelay = visual.SwapDelay;
            }

            visual.Renderer.sprite = HasInteracted ? visual.NonInteractableSprite : visual.InteractableSprite;
        }
    }

    private void Interact()
    {
        // Ignores input when the construction was already used, the game is paused, the hero or
        // its XP controller is missing, or a level-up is being prepared.
        if (HasInteracted || PaceController.Instance == null || PaceController.Instance.IsPaused || Hero.Instance == null || Hero.Instance.HeroXPController == null || Hero.Instance.HeroXPController.IsPreparingLevelup)
            return;

        if (_interactRoutine == null)
            _interactRoutine = StartCoroutine(Internal_Interact());
    }
}
