/*
 * Keeps a single persistent cursor manager that confines the cursor to the window and swaps
 * between the default and click cursor textures while the left mouse button is held.
 */
using Peldedex.Logs;
using UnityEngine;

public class CursorManager : MonoBehaviour
{
    public static CursorManager Instance { get; private set; }

    [SerializeField] private Vector2 _hotspot;
    [SerializeField] private CursorMode _cursorMode;

    [SerializeField] private Texture2D _defaultCursor;
    [SerializeField] private Texture2D _clickCursor;
    private Texture2D _newCursor;
    private bool _isCursorEnabled = true;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Passing the component keeps its whole GameObject alive across scene loads.
            DontDestroyOnLoad(this);
        }
        else
        {
            Log.PostWarning("Multiple CursorManagers were active at the same time destroying the latter.");
            Destroy(this);
        }
    }

    void Start()
    {
        Cursor.SetCursor(_defaultCursor, _hotspot, _cursorMode);
        Cursor.lockState = CursorLockMode.Confined;
    }

    void Update()
    {
        // While disabled, the cursor texture is no longer swapped each frame.
        if(!_isCursorEnabled)
        {
            return;
        }
        
        if (Input.GetMouseButton(0))
        {
            _newCursor = _clickCursor;
        }
        else
        {
            _newCursor = _defaultCursor;
        }

        Cursor.SetCursor(_newCursor, _hotspot, _cursorMode);
    }

    public void SetCursorEnabled(bool enabled)
    {
        _isCursorEnabled = enabled;

        // Disabling locks and hides the cursor; enabling confines it again and shows it.
        if(enabled)
        {
            Cursor.lockState = CursorLockMode.Confined;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
        }

        Cursor.visible = enabled;
    }
}
