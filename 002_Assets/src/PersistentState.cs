/*
 * Holds match setup on one tagged object that survives level loads: human and AI player counts and
 * AI difficulty. Get finds that object by tag, or creates, tags and persists it on first use. When
 * profiling is enabled, Get also creates a profile reporter object if none exists yet.
 */
using UnityEngine;

//Intance of this persists between levels
[ExecuteInEditMode]
public class PersistentState : MonoBehaviour {
	
	public int numPlayersToSpawn;
	public int numAIPlayersToSpawn;
	public AIDifficulty aiDifficulty;
    public bool m_aiControlHumans = false;

    /// <summary>
    /// Awake overwrites whatever the serialized fields held, so a new instance starts with one
    /// human and three AI players, four in total.
    /// </summary>
    void Awake() {
		// default values
		numPlayersToSpawn = 1;
		numAIPlayersToSpawn = 3;
		aiDifficulty = AIDifficulty.Medium;
    }
	
	void OnLevelWasLoaded() {
	}

    public static PersistentState Get() {
		GameObject persistentStateObject = null;

		if (LansaTra.Profiler.Enabled && GameObject.Find("__ProfileReporter") == null) {
			GameObject profiler = new GameObject("__ProfileReporter");
			profiler.AddComponent<ProfileReporter>();
		}

		persistentStateObject = GameObject.FindWithTag("PersistentState");

        if (persistentStateObject == null) {
            // create it
            persistentStateObject = new GameObject("PersistentState");
            persistentStateObject.AddComponent<PersistentState>();
            persistentStateObject.tag = "PersistentState";
            // DontSave keeps the object created at runtime from being written into the scene,
            // which matters because the class also runs in edit mode.
            persistentStateObject.hideFlags = HideFlags.DontSave;
            DontDestroyOnLoad(persistentStateObject);
        }
        if (persistentStateObject != null) {
            return persistentStateObject.GetComponent<PersistentState>();
        }
        return null;
    }

    /// <summary>
    /// The total number of players to spawn.
    /// This includes both human and AI players.
    /// </summary>
    public int totalToSpawn {
        get { return numPlayersToSpawn + numAIPlayersToSpawn; }
    }

	public bool RecordPlayerGhost {
		get { 
			return false;
		}
	}
}
