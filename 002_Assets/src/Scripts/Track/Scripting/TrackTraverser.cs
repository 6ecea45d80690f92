/*
 * Follows a moving point across the network of track splines and hubs and keeps its current
 * location as either a spline with t or a hub with t and a sector. Teleport finds a location with
 * a global search. Move then searches only near the last t, using the previous change in t to
 * predict the next. When t runs past a spline end, Move hands over to the linked hub, or wraps
 * around when no hub is linked. A hub hands the point back to a spline when it leaves through a
 * sector's far end. The getters read track data at the stored location and give fixed defaults
 * when there is none.
 */
using UnityEngine;

public class TrackTraverser
{
    TrackLocation m_location;
    /// <summary>
    /// Change in t from the last Move, used to predict the next position and to size the search
    /// spread.
    /// </summary>
    float m_prevDeltaT;
    //--------------------------------------------------
    public TrackTraverser(Vector3 _point)
    {
        Teleport(_point);
    }
    //--------------------------------------------------
    public void Teleport(Vector3 _point)
    {
        // With no tagged spline found, the location is left empty and every getter returns its
        // default. Otherwise Move runs at once so the point can settle or transfer to a hub
        // straight away.
        TrackSpline closestSpline = TrackSpline.FindClosestToPoint(_point);
        if(closestSpline == null)
        {
            m_location = new TrackLocation();
            m_prevDeltaT = 0f;
        }
        else
        {
            var closestT = closestSpline.ClosestTTo(_point);
            m_location = new TrackLocation(closestSpline, closestT);
            m_prevDeltaT = 0f;
            Move(_point);
        }
    }
    //--------------------------------------------------
    public void Move(Vector3 _point)
    {
        // Up to two passes, so one call can cross one boundary and then locate the point on the
        // new spline or hub. The loop breaks as soon as t lands inside a spline or sector.
        for (int i = 0; i < 2; ++i)
        {
            if(m_location.m_spline != null)
            {
                var trackSpline = m_location.m_spline;
                var currT = m_location.m_t;
                //------------------------------
                float t;
                var hintT = currT + m_prevDeltaT;
                // Spread stays in [0.05, 0.5], and the search window is ±0.5 around the current t.
                // For example, a previous delta of 0.02 gives hint currT + 0.02 and spread 0.05.
                var spread = Mathf.Clamp(Mathf.Abs(m_prevDeltaT), 0.05f, 0.5f);
                t = trackSpline.ClosestTTo(_point, hintT, spread, currT-0.5f, currT+0.5f);
                m_prevDeltaT = t - currT;
                //------------------------------
                if(t > trackSpline.MaxT)
                {
                    if(trackSpline.HubAtTail != null)
                    {
                        var hub = trackSpline.HubAtTail;
                        var hubSector = trackSpline.HubSectorAtTail;
                        m_location = new TrackLocation(hub, hub.MinSectorT(hubSector), hubSector);
                        m_prevDeltaT = 0.0f;
                    }
                    else
                    {
                        m_location.m_t = t - trackSpline.MaxT;
                    }
                }
                else if(t < 0.0f)
                {
                    if(trackSpline.HubAtHead != null)
                    {
                        var hub = trackSpline.HubAtHead;
                        var hubSector = trackSpline.HubSectorAtHead;
                        m_location = new TrackLocation(hub, hub.MaxSectorT(hubSector), hubSector);
                        m_prevDeltaT = 0.0f;
                    }
                    else
                    {
                        m_location.m_t = t + trackSpline.MaxT;
                    }
                }
                else
                {
                    m_location.m_t = t;
                    break;
                }
            }
            else if(m_location.m_hub != null)
            {
                var hub = m_location.m_hub;
                float hubT;
                int hubSector;
                hub.ClosestInfoTo(_point, out hubT, out hubSector);
                var isOutgoingSpline = hub.IsSectorOutgoing(hubSector);
                // The point leaves an outgoing sector past its maximum onto that spline's head, or
                // leaves an incoming sector below its minimum onto that spline's tail.
                if(isOutgoingSpline && hubT > hub.MaxSectorT(hubSector))
                {
                    var spline = hub.SplineAtSector(hubSector);
                    m_location = new TrackLocation(spline, 0.0f);
                }
                else if(!isOutgoingSpline && hubT < hub.MinSectorT(hubSector))
                {
                    var spline = hub.SplineAtSector(hubSector);
                    m_location = new TrackLocation(spline, spline.MaxT);
                }
                else
                {
                    m_location.m_t = hubT;
                    m_location.m_sector = hubSector;
                    break;
                }
            }
        }
    }
    //--------------------------------------------------
    public void GetInfo(out Vector3 o_point, out Vector3 o_tangent, out Vector3 o_normal, out float o_width)
    {
        if(m_location.m_spline != null)
        {
            m_location.m_spline.InfoAtT(m_location.m_t, out o_point, out o_tangent, out o_normal, out o_width);
            // Only the spline tangent is normalised here; the hub result is returned as the hub
            // gives it.
            Vector3Utils.Normalise(ref o_tangent);
        }
        else if(m_location.m_hub != null)
        {
            m_location.m_hub.InfoAt(m_location.m_t, m_location.m_sector, out o_point, out o_tangent, out o_normal, out o_width);
        }
        else
        {   
            // Defaults when there is no location: origin, world forward and right, and a width of
            // 1000.
            o_point = Vector3.zero;
            o_tangent = Vector3.forward;
            o_normal = Vector3.right;
            o_width = 1000.0f;
        }
    }
    //--------------------------------------------------
    public Vector3 GetUp()
    {
        if(m_location.m_spline != null)
        {
            return m_location.m_spline.UpAtT(m_location.m_t);
        }
        else if(m_location.m_hub != null)
        {
            return m_location.m_hub.UpAt();
        }
        else
        {
            return Vector3.up;
        }
    }
    //--------------------------------------------------
    public float GetHeight(float _widthProp)
    {
        if(m_location.m_spline != null)
        {
            return m_location.m_spline.HeightAt(m_location.m_t, _widthProp);
        }
        else if(m_location.m_hub != null)
        {
            return m_location.m_hub.HeightAt(_widthProp);
        }
        else
        {
            return 0.0f;
        }
    }

    //--------------------------------------------------
    public TrackLocation Location
    { 
        get {
            return m_location;
        }
    }
    //--------------------------------------------------
    public TrackSpline CurrentTrackSpline
    { 
        get {
            return m_location.m_spline;
        }
    }
    //--------------------------------------------------
    public TrackHub CurrentTrackHub
    { 
        get {
            return m_location.m_hub;
        }
    }
    //--------------------------------------------------
    public float CurrentT
    { 
        get {
            return m_location.m_t;
        }
    }
    //--------------------------------------------------
    public int CurrentHubSector
    { 
        get {
            return m_location.m_sector;
        }
    }
}
