using UnityEngine;

/// <summary>
/// None is declared last, at value 5, not 0.
/// </summary>
public enum JoystickType
{
	ps3,
	ps2,
	xbox,
	ouya,
	usb,
	none
};



public struct ReParamNode
{
    public float s;
    public float t;
    public float dsdt;
    public float dtds;
};


/// <summary>
/// Structs default to sequential layout, so field order here fixes the in-memory layout.
/// </summary>
public struct RopeUpdateParams
{
    public uint m_numParticles;
    public float m_restLength;
    public float m_straighten;
    public float m_radius1;
    public Vector2 m_pos0;
    public Vector2 m_pos1;
};



public struct RopeUpdateMeshParams
{
    public uint m_numParticles;
    public float m_frameLerp;
    public float m_y0;
    public float m_y1;
    public float m_lengthProp;
    public Vector2 m_renderPos0;
    public Color m_colour;
};



//*********************************************************************************************
// Track Graph Edge - describes the edge type of a the graph for rendering decals (motor oil, etc)
//*********************************************************************************************
public enum TrackEdgeType
{
    None,       // Material 0 - Physical grass graphics
    Snow,       // Material 1 - Snow
    Grass,      // Material 2 - Physical no grass graphics
    Air         // Air (between tracks??)
};




//*********************************************************************************************
// RubberBanding
//*********************************************************************************************
public enum RubberBanding
{
    /// <summary>
    /// Declared slowest to fastest, so None falls at value 2, in the middle.
    /// </summary>
    VerySlow,
    Slow,
    None,
    Fast,
    VeryFast
};


/// <summary>
/// Two levels only: Game is value 0 and Gameplay is 1.
/// </summary>
public enum PauseLevel
{
    Game,
    Gameplay
};
