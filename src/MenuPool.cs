/*
 * Keeps one MenuPool: the first instance to wake becomes the static instance, later ones destroy
 * their GameObject, and destroying the holder clears the reference.
 */
using UnityEngine;

public class MenuPool : MonoBehaviour
{
    //
    // PUBLIC
    //
    public static MenuPool _pInstance
    {
        get { return _instance; }
    }

    //
    // INTERNAL PRIVATE
    //
    private static MenuPool _instance;

    void Awake()
    {
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
