using UnityEngine;

public class randomLightning : MonoBehaviour
{

    public MeshRenderer[] lightningStrikes;

    private int strikesToShow;
    private int strikesToShowLimit = 10;
    private int totalNumberOfStrikes;
    public int delayBetweenStrikes = 190;

    // Use this for initialization
    void Start()
    {
        totalNumberOfStrikes = lightningStrikes.Length;
    }

    // Update is called once per frame
    void Update()
    {

        strikesToShow = Random.Range(0, strikesToShowLimit);

        // turn off all strikes
        for (int i = 0; i < totalNumberOfStrikes; i++)
        {
            lightningStrikes[i].enabled = false;
        }


        // This is a chance per frame, not a time. With 190, strikes show only when the roll of 0
        // to 199 is 190 or more, about 5% of frames.
        if (Random.Range(0, 200) < delayBetweenStrikes)
        {
            return; // no enable stikes this frame
        }

        // turn on required numbers
        for (int i = 0; i < strikesToShow; i++)
        {
            // Indices can repeat, so fewer distinct strikes than strikesToShow (0 to 9) may light.
            int strikeIndex = Random.Range(0, totalNumberOfStrikes);
            lightningStrikes[strikeIndex].enabled = true;
        }
    }

  }
