/*
 * Spawns a floating identifier above each human player's vehicle, one after another. Play
 * subscribes to the race manager's launch, replay and aborted events, and any of them cancels the
 * pending spawns. Both the normal end of the coroutine and AbortOnEvent unsubscribe and drop the
 * manager reference.
 */
using System;
using System.Collections;
using UnityEngine;

[AddComponentMenu("GUI/In Race Identifiers")]
public class InRaceIdentifiers : MonoBehaviour
{
    private RaceManager m_raceManager;

    public GameObject m_identifierPrefab;

    public float m_distAbove = 1.5f;

    public float m_initialDelay = 0.5f;

    public float m_quickDelay = 0.2f;

    public float m_cascadeDelay = 0.125f;

    public void Play(RaceManager _raceManager, bool _quick)
    {
        m_raceManager = _raceManager;
        this.m_raceManager.OnRaceLaunchEvent += new System.EventHandler(this.AbortOnEvent);
        this.m_raceManager.OnRaceReplayEvent += new System.EventHandler(this.AbortOnEvent);
        this.m_raceManager.OnRaceAbortedEvent += new System.EventHandler(this.AbortOnEvent);
        base.StartCoroutine(this.PlayCoroutine(_raceManager, _quick));
    }

    private IEnumerator PlayCoroutine(RaceManager _raceManager, bool _quick)
    {
        // Quick mode waits m_quickDelay instead of m_initialDelay, 0.2 s rather than 0.5 s by
        // default.
        yield return new WaitForSeconds((!_quick) ? this.m_initialDelay : this.m_quickDelay);
        int numRacers = _raceManager.NumRacers;
        int numHumans = _raceManager.NumHumans;
        // Needs at least two racers and one human. The first NumHumans vehicle indices are treated
        // as the humans.
        if (numRacers > 1 && numHumans > 0)
        {
            // Camera rotation is sampled once, so every identifier faces the camera as it was now
            // and sits m_distAbove along the camera's up.
            Quaternion cameraRotation = MainCamera.Transform.rotation;
            for (int i = 0; i != numHumans; i++)
            {
                // Each identifier first waits m_cascadeDelay. With two humans and the defaults,
                // normal mode spawns them at 0.625 s and 0.75 s.
                yield return new WaitForSeconds(this.m_cascadeDelay);
                Vehicle vehicle = _raceManager.GetVehicle(i);
                if (vehicle != null)
                {
                    Vector3 pos = vehicle.Position + cameraRotation * Vector3.up * this.m_distAbove;
                    GameObject identifierGO = (GameObject)UnityEngine.Object.Instantiate(this.m_identifierPrefab, pos, cameraRotation);
                    // Parented to the vehicle so it follows it. The colour and RaceIdentifier
                    // setup are skipped when those components are absent.
                    identifierGO.transform.parent = vehicle.transform;
                    AddColourToMesh addColourToMesh = identifierGO.GetComponentInChildren<AddColourToMesh>();
                    if (addColourToMesh != null)
                    {
                        addColourToMesh.m_colour = vehicle.BrightColour;
                    }
                    RaceIdentifier raceIdentifier = identifierGO.GetComponentInChildren<RaceIdentifier>();
                    if (raceIdentifier != null)
                    {
                        raceIdentifier.Init(_raceManager, _quick);
                    }
                }
            }
        }
        this.m_raceManager.OnRaceLaunchEvent -= new System.EventHandler(this.AbortOnEvent);
        this.m_raceManager.OnRaceReplayEvent -= new System.EventHandler(this.AbortOnEvent);
        this.m_raceManager.OnRaceAbortedEvent -= new System.EventHandler(this.AbortOnEvent);
        this.m_raceManager = null;
        yield break;
    }

    private void AbortOnEvent(object _sender, EventArgs _args)
    {
        // This also ends PlayCoroutine before its own unsubscribe runs, so the handlers are
        // removed here.
        base.StopAllCoroutines();
        this.m_raceManager.OnRaceLaunchEvent -= new System.EventHandler(this.AbortOnEvent);
        this.m_raceManager.OnRaceReplayEvent -= new System.EventHandler(this.AbortOnEvent);
        this.m_raceManager.OnRaceAbortedEvent -= new System.EventHandler(this.AbortOnEvent);
        this.m_raceManager = null;
    }
}
