/*
 * Keeps a single scene-wide instance reachable through Instance and exposes its Transform; any
 * later copy destroys its own GameObject in Awake.
 */
#region

using Peldedex.Logs;
using UnityEngine;

#endregion

public class WorldSpaceCanvas : MonoBehaviour
{
    public static WorldSpaceCanvas Instance { get; private set; }
    public Transform GetTransform => _transform;
    
    private Transform _transform;
    
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        
        _transform = GetComponent<Transform>();
    }
}
