using UnityEngine;

public class PlaySound : MonoBehaviour
{
    public string[] soundNames; //some sounds have soo many variations!

	// Use this for initialization
	public void Start()
    {
        // Range's integer overload excludes the upper bound: with 3 names it yields 0, 1 or 2. An
        // empty array fails on indexing.
        if (Facades<SoundManager>.Instance != null)
        {
            // pick a random sound index encompassing the whole range of possible random sounds
            int soundsIndex = UnityEngine.Random.Range(0,soundNames.Length);
            
            // play a random sound
            Facades<SoundManager>.Instance.Play3DOneShotSound(soundNames[soundsIndex], transform.position);
        }
	}
}
