/*
 * Runs TrackUtils.ReverseTrack during Awake, then destroys its own GameObject in Start.
 */
using UnityEngine;

public class ReverseTrack : MonoBehaviour 
{

	// Use this for initialization
	void Awake () 
    {
        TrackUtils.ReverseTrack();
	}

    void Start()
    {
        UnityEngine.Object.Destroy(gameObject);
    }

}
