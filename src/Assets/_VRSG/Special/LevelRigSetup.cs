/*
 * Builds a name lookup of the rig objects assigned in the inspector and becomes the static
 * instance once Initialise has run. Until then, or for unknown names, GetNamedObject logs a
 * warning and returns null.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelRigSetup : MonoBehaviour
{
    private static LevelRigSetup _instance;

    public GameObject[] objects;
    private Dictionary<string, GameObject> _rigObjects = new Dictionary<string, GameObject>();

    public static LevelRigSetup _pInstance
    {
        get { return _instance; }
        set { _instance = value; }
    }


    public void Initialise()
    {
        _instance = this;

        for (int i = 0, length = objects.Length; i < length; ++i)
        {
            // Objects sharing a name overwrite earlier ones, so the last one in the array wins.
            _rigObjects[objects[i].name] = objects[i];
        }
    }

    public GameObject GetNamedObject(string objName)
    {
        if (!_rigObjects.ContainsKey(objName))
        {
            Debug.LogWarning("LevelRigSetup::No such object: " + objName);
            return null;
        }
        return _rigObjects[objName];
    }

}
