/*
 * Trigger callbacks that find a Vehicle on the root of the touching collider's hierarchy and
 * forward enter and exit to its visuals; anything else is ignored.
 */
using UnityEngine;

/// <summary>
/// Notifies a vehicle's visuals when the vehicle enters or leaves a specific area.
/// </summary>
[AddComponentMenu("Graphics/Obscured Rendering Zone")]
public class ObscuredRenderingZone : MonoBehaviour
{
    //---------------------------------------------------------
    // Methods
    //---------------------------------------------------------
    void OnTriggerEnter( Collider _collider )
    {
        // Each collider of a vehicle fires its own callback, so one vehicle can send several
        // enters.
        Vehicle vehicle = _collider.transform.root.GetComponent<Vehicle>();
        
        if( vehicle != null && vehicle.Visuals != null )
        {
            vehicle.Visuals.EnterObscuredZone();
        }
    }
    
    void OnTriggerExit( Collider _collider )
    {
        Vehicle vehicle = _collider.transform.root.GetComponent<Vehicle>();
        if( vehicle != null && vehicle.Visuals != null )
        {
            vehicle.Visuals.ExitObscuredZone();
        }
    }
}
