using UnityEngine;
using System.Collections;

// This script checks if a vehilce has entered a trigger zone 
// and notifies the UIController.

[AddComponentMenu( "Gameplay/Tutorial Trigger" )]
public class TutorialTrigger : MonoBehaviour
{
  public enum GrappleZone
  {
    StartBegin,
    StartEnd,
    FinishBegin,
    FinishEnd,
  }

  public GameObject m_target;
  public GrappleZone m_zone;
  public int m_triggerID;

  // Ignore other things that might enter our collider. 
  private bool m_allowTrigger;

  // Use this for initialization
  void Start()
  {
    if( m_target == null )
    {
      GameObject go = GameObject.FindGameObjectWithTag( "UIController" );
      m_target = go;
    }

    m_allowTrigger = true;
  }

  // Anything that doesn't match the type of our spinnley box won't trigger.
  void OnTriggerEnter( Collider collider )
  {
    Vehicle vehicle = collider.transform.root.GetComponent<Vehicle>();

    if( vehicle != null && m_target != null && m_allowTrigger )
    {
      m_target.BroadcastMessage( "TutorialEvent_EnterTrigger", this, SendMessageOptions.DontRequireReceiver );

      // Suppress the trigger for a bit to avoid collider green wall. 
      StartCoroutine( SuppressTrigger() );
    }
  }



  // Suppress the trigger for a bit. 
  IEnumerator SuppressTrigger()
  {
    m_allowTrigger = false;
    yield return YieldCache.WaitForSeconds( 0.2f );
    m_allowTrigger = true;
  }
}
