/*
 * Plays a note while a Fork-tagged collider and a Tripod-tagged collider are both within range of
 * this object, choosing the clip from the difference between their rounded X positions and
 * shifting tripodGroup by the tripod's rounded value. Each frame it looks for a fork first, then
 * for a tripod; a different clip restarts playback, and the same clip plays again once it has
 * finished. If no fork or no tripod is found among the colliders in range, the audio stops, the
 * clip is cleared and tripodGroup goes back to the local position stored on enable.
 */
using UnityEngine;

public class TripodGroupController : MonoBehaviour
{
    public Transform tripodGroup;
    public AudioClip[] notePlayed;
    AudioSource audioSource;

    private Vector3 originalPosition;

    public float forkEffectRadius = 1f;
    public float tripodEffectRadius = 1f;

    private GameObject fork;
    private GameObject tripods;

    void OnEnable()
    {
        // The stored position is the base for every offset applied in notePlayedValue and the
        // target of each reset.
        originalPosition = new Vector3(tripodGroup.localPosition.x,tripodGroup.localPosition.y, tripodGroup.localPosition.z);
        audioSource = GetComponent<AudioSource>();
    }

    void Update()
    {
        // When nothing at all is in range, this loop never runs, so nothing is stopped or reset
        // that frame.
        Collider[] forkColliders = Physics.OverlapSphere(transform.position, forkEffectRadius);

        foreach (Collider col in forkColliders)
        {
            // When no fork is among the colliders, the audio is stopped and the group's position
            // is reset.
            if (col.tag == "Fork")
            {
                fork = col.gameObject;

                Collider[] tripodColliders = Physics.OverlapSphere(transform.position, tripodEffectRadius);

                foreach (Collider col2 in tripodColliders)
                {
                    if (col2.tag == "Tripod")
                    {
                        tripods = col2.gameObject;

                        // notePlayedValue can run twice here, and each call also moves
                        // tripodGroup.
                        if (audioSource.clip!=notePlayedValue())
                        {
                            audioSource.clip = notePlayedValue();
                            audioSource.Stop();
                            audioSource.Play();
                        }
                        else if(!audioSource.isPlaying)
                        { 
                            audioSource.clip = notePlayedValue();                           
                            audioSource.Play();
                        }
                        // Only the first tripod found is used; later colliders are ignored.
                        break;
                    }
                    else if (!System.Array.Exists(tripodColliders, c => c.tag == "Tripod"))
                    {
                        // When no tripod is among the colliders, the sound stops and the group's
                        // position is reset.
                        audioSource.Stop();
                        audioSource.clip = null;
                        tripodGroup.localPosition = originalPosition;
                    }
                }

                break;
            }
            else if (!System.Array.Exists(forkColliders, c => c.tag == "Fork"))
            {
                audioSource.Stop();
                audioSource.clip = null;
                tripodGroup.localPosition = originalPosition;
            }
        }

    }

    AudioClip notePlayedValue()
    {
        AudioClip playedSound = null;

        // A tripod at X 7 rounds to 70 and a fork at X 3 rounds to 30; the difference of 40 picks
        // notePlayed[1].
        int tripodValue = roundToNearest5(tripods.transform.position.x), forkValue = roundToNearest5(fork.transform.position.x);

        // A difference of 0 or plus or minus 20 picks notePlayed[0], and plus or minus 140 picks
        // notePlayed[6]; 40, 60, 80 and 120 match only positive differences, and any other
        // difference returns null. notePlayed needs at least seven entries.
        if (tripodValue-forkValue==0)
        {
            playedSound = notePlayed[0];
        }

        else if(Mathf.Abs(tripodValue-forkValue)==20)
        {
            playedSound = notePlayed[0];
        }

        else if (tripodValue- forkValue == 40)
        {
            playedSound = notePlayed[1];
        }

        else if (tripodValue - forkValue == 60)
        {
            playedSound = notePlayed[2];
        }

        else if (tripodValue - forkValue == 80)
        {
            playedSound = notePlayed[3];
        }

        else if (tripodValue - forkValue == 120)
        {
            playedSound = notePlayed[5];
        }

        else if (Mathf.Abs(tripodValue - forkValue) == 140)
        {
            playedSound = notePlayed[6];
        }

        // The group is offset by the tripod's rounded value alone, not by the difference.
        tripodGroup.localPosition = new Vector3(originalPosition.x+tripodValue, originalPosition.y, originalPosition.z);

        return playedSound;
    }

    int roundToNearest5(float value)
    { 
        // Doubles the value, rounds it up to an integer and multiplies by 5: 2 gives 20, while 2.1
        // gives ceil(4.2) = 5 and so 25.
        return (int)Mathf.Ceil(value * 10 / 5) * 5;
    }

    void OnDrawGizmos()
    {
        // Set Gizmo color to green for the effect radius visualization
        Gizmos.color = Color.green;
        // Only the fork radius is drawn; the tripod radius is not shown.
        Gizmos.DrawWireSphere(transform.position, forkEffectRadius);
    }
}
