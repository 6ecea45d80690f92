/*
 * Places the active start/finish line on the nearest track spline and, when no race controller
 * exists, spawns the starting field of human and AI vehicles. Awake leaves one object tagged
 * Finish active, chosen by priority. Start snaps this object onto the spline, draws the line and
 * builds the grid, then spawns vehicles and launches them a frame later. It also orders the
 * splines reachable from the finish spline and numbers as waypoints those ordered against every
 * other spline. Other code reaches the active instance through Get and reads spline, waypoint and
 * lap data from its properties.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class FinishLine : MonoBehaviour
{
    /// <summary>
    /// Square bit matrix of a before-relation between spline indices: bit left*numSplines+right
    /// means left comes before right. With 4 splines, Less(1,3) reads bit 7.
    /// </summary>
    class SplineOrdering
    {
        System.Collections.BitArray m_bitArray;
        int m_numSplines;
        public SplineOrdering(int numSplines)
        {
            m_bitArray = new System.Collections.BitArray(numSplines * numSplines);
            m_numSplines = numSplines;
        }

        public bool Less(int left, int right)
        {
            return m_bitArray[left * m_numSplines + right];
        }

        public void SetLess(int left, int right)
        {
            m_bitArray[left * m_numSplines + right] = true;
        }

        /// <summary>
        /// Comparison for sorting: -1 when left is marked before right, 1 for the reverse, 0 when
        /// neither bit is set.
        /// </summary>
        public int Compare(TrackSpline left, TrackSpline right)
        {
            if (this.Less(left.Index, right.Index)) { return -1; }
            if (this.Less(right.Index, left.Index)) { return 1; }
            return 0;
        }
    }

    private TrackSpline m_trackSpline = null;
    private GameObject m_grid = null;
    private float m_splineT;
    private int m_numWaypoints = 0;
    private int m_numSplines;
    private bool m_reversed = false;

    public int m_priority = 0;
    public GameObject DynamicCamera;
    public GameObject m_gridPrefab;
    public float m_gridYOffset;
    public bool m_disableRendering = false;
    public bool m_spawnVehicles = true;
    public float m_gridScaleTweak = 1f;
    public float m_bestLapTime;
    public float m_bestLapTimeRev;
    public float m_aiAdjust;
    public float m_aiAdjustRev;

    /// <summary>
    /// Flips the direction each call, so two calls restore the forward values of BestLapTime and
    /// AIAdjust.
    /// </summary>
    public void OnReverseTrack() { m_reversed = !m_reversed; }

    /// <summary>
    /// Another line with priority at or below this one is deactivated, together with its grid;
    /// otherwise this object deactivates itself. With priorities 0 and 2, the 2 disables the 0 and
    /// the 0 disables itself, which leaves a single active line for Get.
    /// </summary>
    void Awake()
    {
        GameObject[] finishLines = GameObject.FindGameObjectsWithTag("Finish");
        for (int i = 0; i < finishLines.Length; ++i)
        {
            GameObject finishGO = finishLines[i];
            if (finishGO == this.gameObject) continue;
            var other = finishGO.GetComponent<FinishLine>();
            if (other.m_priority <= m_priority)
            {
                finishGO.active = false;
                if (other.m_grid != null)
                {
                    other.m_grid.SetActiveRecursively(false);
                }
            }
            else if (m_priority < other.m_priority)
            {
                gameObject.active = false;
                if (m_grid != null)
                {
                    m_grid.SetActiveRecursively(false);
                }
            }
        }
    }

	void Start() 
    {
        Transform finishTx = transform;
        m_trackSpline = TrackSpline.FindClosestToPoint(finishTx.position);

        PersistentState state = PersistentState.Get();

        // The parameter is the point on the closest spline nearest this object. The checks below
        // convert it to a distance along the spline and keep it away from the spline's ends.
        m_splineT = m_trackSpline.ClosestTTo(finishTx.position);
        float splineLength   = m_trackSpline.Length;

        // postion raise amount
        const float c_finishRise = 1f;
        const float c_finishEndRise = 2.5f;

        float distTxSpline = m_trackSpline.ReParamTtoS(m_splineT);
        // A spline with no hub at its tail ends there. A line within 1.25 of that end wraps to
        // t=0, and one within 2.5 is pulled back to 2.5 before the end: with length 100, s=99
        // snaps to the start and s=98 moves to 97.5. A spline that continues into a hub is instead
        // clamped into [2.5, length-2.5].
        if (m_trackSpline.HubAtTail == null)
        {
            if (distTxSpline > splineLength - 1.25f)
            {
                Debug.LogWarning("FinishLine is too close to spline end, snapping to start");
                m_splineT = 0f;
            }
            else if (distTxSpline > splineLength - c_finishEndRise)
            {
                Debug.LogWarning("FinishLine is too close to spline end, snapping to end limit");
                m_splineT = m_trackSpline.ReParamStoT(splineLength - c_finishEndRise);
            }
        }
        else if (distTxSpline < c_finishEndRise)
        {
            Debug.LogWarning("FinishLine is too close to spline start, snapping to start limit");
            m_splineT = m_trackSpline.ReParamStoT(c_finishEndRise);
        }
        else if (distTxSpline > splineLength - c_finishEndRise)
        {
            Debug.LogWarning("FinishLine is too close to spline end, snapping to end limit");
            m_splineT = m_trackSpline.ReParamStoT(splineLength - c_finishEndRise);
        }

        Vector3 dirThruSectorNorm;
        Vector3 finishPos;
        Vector3 finishRightNorm;
        float finishHalfWidth;
        m_trackSpline.InfoAtT(m_splineT, out finishPos, out dirThruSectorNorm, out finishRightNorm, out finishHalfWidth);

        Vector3 trackUp = m_trackSpline.UpAtT(m_splineT);

        // A width proportion of 0 samples the surface height at the track centre, so groundPos is
        // the centre point on the road.
        float finishHeight = m_trackSpline.HeightAt(m_splineT,0f);
        Vector3 groundPos = finishPos;
        groundPos.y += finishHeight;

        // the spline doesn't account
        // for the banking in the finish road pieces
        // and is preventing the vehicles going through
        Vector3 raisedPos = groundPos;
        raisedPos.y += c_finishRise;
        Vector3 movedPos = raisedPos;
        finishTx.position = movedPos;

        // The line faces the direction of travel with the track's up vector, so finishTx.forward,
        // used for the grid below, points down the track.
        finishTx.rotation = Quaternion.LookRotation(dirThruSectorNorm, trackUp);

        if (m_disableRendering == false)
        {
            // build the line
            LineRenderer line = gameObject.AddComponent<LineRenderer>();
            // The line spans the full width, from -halfWidth to +halfWidth along the right vector,
            // lifted 0.01 along track up to stay off the surface.
            line.SetPosition(0, movedPos + trackUp*0.01f - finishHalfWidth * finishRightNorm);
            line.SetPosition(1, movedPos + trackUp*0.01f + finishHalfWidth * finishRightNorm);
            line.SetColors(Color.green, Color.green);
            line.sharedMaterial = (Material)Resources.Load("Materials/VertexColour");
        }

        if (m_gridPrefab != null)
        {
            m_grid = Instantiate(m_gridPrefab) as GameObject;
            // A half-width of 6 gives scale 1; a half-width of 9 with a tweak of 1 gives 1.5. The
            // mesh's Y bound, scaled the same way, is taken as its length, and the grid is pushed
            // forward by half of it from the ground point.
            float gridScale = finishHalfWidth / 6f;
            gridScale *= m_gridScaleTweak;

            float gridMeshLength = m_grid.GetComponentInChildren<MeshFilter>().mesh.bounds.size.y;
            gridMeshLength *= gridScale;

            Vector3 gridPos = groundPos;
            gridPos += finishTx.forward * (gridMeshLength * 0.5f);
            gridPos.y += m_gridYOffset;

            m_grid.transform.position = gridPos;
            m_grid.transform.rotation = finishTx.rotation;
            m_grid.transform.localScale = new Vector3(gridScale, gridScale, gridScale);
            m_grid.transform.parent = transform;
        }

        Vehicle[] spawnedVehicles = null;
        // Vehicles are spawned only when spawning is enabled and no object tagged RaceControl
        // exists. Otherwise spawnedVehicles stays null and no launch runs.
        if (m_spawnVehicles && GameObject.FindWithTag("RaceControl") == null)
        {
            GameObject gameCamera = GameObject.FindWithTag("MainCamera");

			DynamicCamera dynamicCamera = null;
			// The main camera is replaced by a DynamicCamera prefab instance that copies its
			// background colour with full alpha. Vehicles are tracked by a camera only in this
			// case.
			if (Settings.DynamicCamera)
			{
				GameObject cameraObject = Instantiate(DynamicCamera) as GameObject;
				dynamicCamera = cameraObject.GetComponent<DynamicCamera>();
				Color backgroundColour = gameCamera.camera.backgroundColor;
				backgroundColour.a = 1.0f;
				dynamicCamera.camera.backgroundColor = backgroundColour;

				// swap the camera out
				Destroy(gameCamera);
				gameCamera = cameraObject;
			}

            GUILayer guiLayer = gameCamera.GetComponent<GUILayer>();
            if (guiLayer == null)
            {
                gameCamera.AddComponent<GUILayer>();
            }

            StartGrid grid = GetComponent<StartGrid>();

            // FinishLine is near the edge, keep a small berth around cars
            float rumbleAvoidRange = m_trackSpline.rumbleAvoidProp * 2f;
            float rumbleAvoidOffset = -m_trackSpline.rumbleAvoidProp;

            spawnedVehicles = new Vehicle[state.totalToSpawn];
            for (int i = 0; i < state.totalToSpawn; ++i)
            {
                float widthProp = (float)(i + 1) / (float)(state.totalToSpawn + 1);
                widthProp = widthProp * rumbleAvoidRange + rumbleAvoidOffset;
                Vector3 sectorPos = finishPos + widthProp * finishHalfWidth * finishRightNorm;
                sectorPos.y += finishHeight;
                Quaternion sectorRot = Quaternion.LookRotation(dirThruSectorNorm);

                float rotationSnap = 1f;
                // A StartGrid component, if present, overrides the default slot position and
                // rotation for each index.
                if (grid != null)
                {
                    grid.GetLaunchTransform(i, state.totalToSpawn, out sectorPos, out sectorRot, out rotationSnap);
                }

                // The first numPlayersToSpawn indices are human-controlled; the rest get AI at the
                // saved difficulty.
                bool isToBeControlled = i < state.numPlayersToSpawn;
                DynamicCamera cameraForVehicle = (isToBeControlled || Settings.DynamicCameraTrackAI) ? dynamicCamera : null;

                Vehicle vehicle = VehicleFactory.Create(Settings.VehicleType, i, i, sectorPos, sectorRot);
                spawnedVehicles[i] = vehicle;

                if (isToBeControlled)
                {
                    Rect touchRegion = new Rect(0f, 0f, 1f, 1f);
                    // Touch areas are in normalised screen space. One player gets the whole screen
                    // and two split it left and right. Three or more use quadrants: index 0 is
                    // (0,0), 1 is (0.5,0), 2 is (0,0.5) and 3 is (0.5,0.5).
                    if (state.numPlayersToSpawn > 1)
                    {
                        if (state.numPlayersToSpawn == 2)
                        {
                            touchRegion = new Rect(i * 0.5f, 0f, 0.5f, 1f);
                        }
                        else
                        {
                            int row = (i < 2) ? 0 : 1;
                            int col = i % 2;

                            float x = col * 0.5f;
                            float y = row * 0.5f;
                            const float w = 0.5f;
                            const float h = 0.5f;
                            touchRegion = new Rect(x,y,w,h);
                        }
                    }

                    VehicleFactory.AddHumanController(vehicle, new TouchRegion(touchRegion), vehicle.PlayerIndex);
                }
                else
                {
                    VehicleFactory.AddAIController(vehicle, state.aiDifficulty, true);
                }

                if (cameraForVehicle != null)
                {
                    cameraForVehicle.TrackObject(vehicle, isToBeControlled);
                }
            }

            StartFanfare fanfare = GetComponent<StartFanfare>();
            if (fanfare != null)
            {
                fanfare.LaunchFanfare();
            }

            // Batching runs once the grid and all vehicles exist.
            SceneSettings.RenderSettings.MeshBatcher.Batch();
        }

        TrackSpline[] splines = IndexedMonoBehaviour<TrackSpline>.All;
        m_numSplines = splines.Length;

        var ordering = new SplineOrdering(m_numSplines);
        // The walk starts at the finish spline, so splines not reachable from it stay unordered
        // against everything.
        this.GenerateSplineOrdering(ordering, new SetList<int>(), m_trackSpline);

        this.AssignSplineWaypoints(ordering, splines);

        if (spawnedVehicles != null)
        {
            StartCoroutine(Launch(spawnedVehicles));
        }
	}

    IEnumerator Launch(Vehicle[] _vehicles)
    {
        // Yielding one frame lets the newly created vehicles run their Start before
        // RaceEvent_Launch is broadcast to them.
        yield return null;

        foreach (Vehicle vehicle in _vehicles)
        {
            vehicle.gameObject.BroadcastMessage("RaceEvent_Launch", SendMessageOptions.DontRequireReceiver);

            if (vehicle.Visuals != null)
            {
                vehicle.Visuals.EmitLaunchParticles(0.4f);
            }
        }
    }

    /// <summary>
    /// Depth-first along one route: every spline already on the path is marked before this one,
    /// then this spline joins the path and the walk continues through the hub at its tail. A route
    /// A, B, C sets A&lt;B, A&lt;C and B&lt;C.
    /// </summary>
    void GenerateSplineOrdering(SplineOrdering ordering, SetList<int> prevSplines, TrackSpline spline)
    {
        foreach (int prevSpline in prevSplines)
        {
            ordering.SetLess(prevSpline, spline.Index);
        }
        prevSplines.Add(spline.Index);

        if (spline.HubAtTail != null)
        {
            this.GenerateSplineOrdering(ordering, prevSplines, spline.HubAtTail);
        }
    }

    void GenerateSplineOrdering(SplineOrdering ordering, SetList<int> prevSplines, TrackHub hub)
    {
        // Each outgoing spline is followed with its own copy of the path, so sibling branches
        // never mark each other as ordered. A spline already on the path is skipped, which ends a
        // lap loop where it began.
        foreach (TrackSpline spline in hub.outgoingSplines)
        {
            // Avoid cycles
            if (prevSplines.Contains(spline.Index) == false)
            {
                var prevSplineCopy = new SetList<int>(prevSplines);
                this.GenerateSplineOrdering(ordering, prevSplineCopy, spline);
            }
        }
    }

    void AssignSplineWaypoints(SplineOrdering ordering, TrackSpline[] splines)
    {
        // Splines marked earlier sort first, and the waypoint numbering below follows this order.
        System.Array.Sort(splines, new System.Comparison<TrackSpline>(ordering.Compare));

        m_numWaypoints = 0;

        for (int i = 0; i != m_numSplines; ++i)
        {
            TrackSpline spline = splines[i];

            bool isUnordered = true;
            // Spline indices are taken as 0..m_numSplines-1. isUnordered stays true only if this
            // spline is marked before or after every other spline.
            for (int j = 0; j != m_numSplines; ++j)
            {
                if (spline.Index != j && ordering.Less(spline.Index, j) == false && ordering.Less(j, spline.Index) == false)
                {
                    isUnordered = false;
                    break;
                }
            }

            if (isUnordered)
            {
                // Such splines get even numbers in sorted order (0, 2, 4); with three of them
                // NumWaypoints ends at 6. Every other spline gets -1.
                spline.Waypoint = m_numWaypoints;
                m_numWaypoints += 2;
            }
            else
            {
                spline.Waypoint = -1;
            }
        }
    }

    public GameObject SpawnAIVehicle(int _playerIndex, float _widthProp, AIDifficulty _difficulty, bool _withVisuals)
    {
        Vector3 dirThruSectorNorm;
        Vector3 finishPos;
        Vector3 finishRightNorm;
        float finishHalfWidth;
        m_trackSpline.InfoAtT(m_splineT, out finishPos, out dirThruSectorNorm, out finishRightNorm, out finishHalfWidth);

        // Height is sampled at the requested width proportion and raised 1 unit, then applied
        // along track up rather than world Y. A _widthProp of 1 places the vehicle at the right
        // edge of the half-width and -1 at the left.
        float finishHeight = m_trackSpline.HeightAt(m_splineT, _widthProp) + 1f;
        Vector3 trackUp = m_trackSpline.UpAtT(m_splineT);

        Vector3 sectorPos = finishPos + _widthProp * finishHalfWidth * finishRightNorm + finishHeight * trackUp;
        Quaternion sectorRot = Quaternion.LookRotation(dirThruSectorNorm);

        // Falls back to the Default prefab when no prefab matches the configured vehicle type.
        GameObject vehicleTemplate = (GameObject)Resources.Load("Prefabs/Vehicles/" + Settings.VehicleType);
        if (vehicleTemplate == null)
        {
            vehicleTemplate = Resources.Load("Prefabs/Vehicles/Default") as GameObject;
        }
        GameObject newVehicle = (GameObject)Instantiate(vehicleTemplate, sectorPos, sectorRot);

        var ai = newVehicle.AddComponent<VehicleAIController>();
        ai.m_difficulty = _difficulty;
        ai.DynamicDifficulty = false;

        PhysicsVehicle vehicle = newVehicle.GetComponent<PhysicsVehicle>();
        vehicle.PlayerIndex = _playerIndex;

        // When requested, the visuals prefab for this player index is attached at the vehicle's
        // origin and registered through SetVisualsGO.
        if (_withVisuals)
        {
            GameObject visualsTemplate = (GameObject)Resources.Load(VehicleFactory.GetVisualsPrefabPath(vehicle.PlayerIndex));
            GameObject newVisuals = (GameObject)Instantiate(visualsTemplate);
            newVisuals.transform.parent = vehicle.transform;
            newVisuals.transform.localPosition = Vector3.zero;
            newVisuals.transform.localRotation = Quaternion.identity;
            vehicle.SetVisualsGO(newVisuals);
        }

        return newVehicle;
    }

    /// <summary>
    /// Returns the first active object tagged Finish, which after Awake is the surviving line, or
    /// null if none is active.
    /// </summary>
    public static FinishLine Get()
    {
        GameObject[] lines = GameObject.FindGameObjectsWithTag("Finish");
        for (int i = 0; i < lines.Length; ++i)
        {
            if (lines[i].active)
            {
                return lines[i].GetComponent<FinishLine>();
            }
        }
        return null;
    }

    public TrackSpline TrackSpline { get { return m_trackSpline; } }
    public float TrackSplineT { get { return m_splineT; } }
    public int NumWaypoints { get { return m_numWaypoints; } }
    /// <summary>
    /// Same value as NumWaypoints: twice the number of waypoint splines.
    /// </summary>
    public int RequiredLapSequence { get { return m_numWaypoints; } }
    public float BestLapTime { get { return m_reversed ? m_bestLapTimeRev : m_bestLapTime; } }
    public float AIAdjust { get { return m_reversed ? m_aiAdjustRev : m_aiAdjust; } }
    public TrackLocation Location { get { return new TrackLocation(m_trackSpline, m_splineT); } }
}
