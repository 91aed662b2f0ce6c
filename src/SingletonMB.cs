using UnityEngine;

/// <summary>
/// Base of the scene managers: one instance per type, reachable through Instance. Awake registers
/// the instance and then calls Initialize; OnDestroy calls Shutdown and unregisters it.
/// </summary>
public class SingletonMB<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    /// <summary>
    /// The registered instance. Before its Awake has run, the scene is searched once; null when no
    /// such object exists (or it was destroyed).
    /// </summary>
    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindAnyObjectByType<T>();
            }
            return _instance;
        }
    }

    protected virtual void Awake()
    {
        _instance = this as T;
        Initialize();
    }

    protected virtual void Initialize()
    {
    }

    protected virtual void OnDestroy()
    {
        Shutdown();
        if (ReferenceEquals(_instance, this))
        {
            _instance = null;
        }
    }

    protected virtual void Shutdown()
    {
    }
}
