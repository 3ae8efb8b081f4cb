/*
 * Samples its Animation clip at a normalized time and returns the fixed driveVel; the controller
 * calls GetMotion each late update for mapped states.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class ForwardMotionOverride : MonoBehaviour {
    public Animation animRef;
    public Vector3 driveVel;

    public Vector3 GetMotion(float t) {
        animRef[animRef.clip.name].normalizedTime = t;
        animRef[animRef.clip.name].enabled = true;
        animRef[animRef.clip.name].weight = 1.0f;
        animRef.Sample();
        animRef[animRef.clip.name].enabled = false;
        return driveVel;
    }
   
}
