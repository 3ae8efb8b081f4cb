/*
 * Every refreshRate of game time, places one pooled object at a random offset within plus or minus
 * randomSpace of this transform, with its forward axis pointing from the main camera toward it.
 */
using UnityEngine;
using Pooling;
using System;

public class TestPool : MonoBehaviour
{
    public float refreshRate = 0.25f;
    private float _lastUpdateTime;
    public string objectName = "Plane";
    private int _numObjectsMade;
    public Vector3 randomSpace = Vector3.one;
    // Update is called once per frame
    void Update ()
    {
        if (ObjectPool._pInstance == null)
            return;

        if (Game.Instance._pTime - _lastUpdateTime > refreshRate)
        {
            // Once as many objects have been made as the pool holds, every pooled object is
            // destroyed and the count starts again.
            if (_numObjectsMade >= ObjectPool._pInstance.GetPoolSize (objectName))
            {
                ObjectPool.DestroyAll ();
                _numObjectsMade = 0;
            }

            Vector3 position = transform.position + new Vector3 (UnityEngine.Random.Range (-randomSpace.x, randomSpace.x), UnityEngine.Random.Range (-randomSpace.y, randomSpace.y), UnityEngine.Random.Range (-randomSpace.z, randomSpace.z));
            Vector3 relativeDir = position - Camera.main.transform.position;
            Quaternion rotation = Quaternion.LookRotation (relativeDir, Vector3.up);
            ObjectPool.Instantiate (objectName, position, rotation);
            ++_numObjectsMade;
            _lastUpdateTime = Game.Instance._pTime;
        }
    }
}
