/*
 * Plain value structs describe streamers. They hold a colour and spin rate for each streamer, and
 * position, normal, tangent and velocity for each particle. Two parameter blocks hold the settings
 * for one particle update step and for building vertices.
 */
using UnityEngine;


namespace StreamerStructs
{
    public struct Streamer
    {
        public Color m_colour;
        public float m_spinRate;
    }

    public struct StreamerParticle
    {
        public Vector3 m_pos;
        public Vector3 m_normal;
        public Vector3 m_tangent;
        public Vector3 m_vel;
    }

    /// <summary>
    /// The counts are unsigned, so neither the streamer count nor the particles per streamer can go
    /// negative.
    /// </summary>
    public struct UpdateParticlesParams
    {
        public uint m_numStreamers;
        public uint m_numParticlesPerStreamer;
        public Vector3 m_accel;
        public Vector3 m_tailAccel;
        public Vector3 m_wind;
        public float m_timeStep;
        public float m_normalLerp;
        public float m_segmentDistance;
        public float m_segmentDistanceTest;
        public float m_constraintScale;
    }

    public struct BuildVerticesParams
    {
        public uint m_numParticles;
        public float m_renderLerp;
        public float m_halfWidth;
        public float m_normalBlend;
    }
}
