/*
 * Keeps its game object alive across scene loads.
 */
using UnityEngine;

public class PersistBetweenScenes : MonoBehaviour {

    void Awake() {
		DontDestroyOnLoad(gameObject);
    }
}
