using UnityEngine;

public class RaceLayout : ScriptableObject
{
    // enums.
    public enum Variant
    {
        Standard,
        Night
    }
    
    // properties.
	public string DisplayName           { get { return(m_debug == true ? m_scenes[0] : Language.Get("ID_" + m_scenes[0])); } }
    /// <summary>
    /// The first scene name serves as the layout's ID and as the base of its localisation keys.
    /// </summary>
    public string ID                    { get { return(m_scenes[0]); } }
    
    public int NumScenes                { get { return(m_scenes.Length); } }
    
    public string GetScene(int _index, Variant _variant)
    { 
        string name = m_scenes[_index];
        // Only the first scene changes for Night. A name without "Blockout" is returned unchanged.
        if (_index == 0 && HasVariants && _variant == Variant.Night)        // First scene is the actual track, so update the name accordingly.
            name = name.Replace("Blockout", "Night");
        return name;   
    }

    /// <summary>
    /// These are inverted from the stored flags, so both default to allowed.
    /// </summary>
    public bool CanReverse              { get { return(!m_noReverse); } }
    public bool HasVariants             { get { return(!m_noVariants); } }
    
    // fields.
    [HideInInspector]
    public string[]     m_scenes;               // Must be inside a folder called "Resources".
    public bool         m_reverseTrack;         // In debug version of an event, this can be defaulted to be reversed.
    public bool         m_debug;                // Used to tell the menu system not to use localisation for this event.
    public bool         m_noReverse;            // Some tracks don't have reverse geometry, so allow that to be recorded.
    public bool         m_noVariants = false;   // Can't switch time of day.
}
