/*
 * Holds a localisation ID and optional format arguments and builds the displayed text lazily.
 * Setting ID, an argument or NumArgs marks the string dirty, and Text rebuilds it only on the next
 * read.
 */
using System;
using UnityEngine;


/// <summary>
/// Represents a localised user-facing string. Can contain inserted values.
/// eg: "ID_General_SplitScreenMenu_String_XArguments"
/// </summary>
[Serializable]
public class LocString 
{
    public static bool s_displayIDs = false;


    public string Text
    {
        get
        {
            if( m_dirty )
            {
                BuildString();
            }
            return m_text;
        }
    }

    public string ID
    {
        set
        {
            m_id = value;
            m_dirty = true;
        }
        get
        {
            return m_id;
        }
    }

    /// <summary>
    /// The argument array is created on the first write with NumArgs slots, so NumArgs must be set
    /// before indexing; an index at or beyond NumArgs throws.
    /// </summary>
    public object this[int index]
    {
        set
        {
            if( m_args == null )
            {
                m_args = new object[m_numArgs];
            }
            m_args[index] = value;
            m_dirty = true;
        }
    }

    public int NumArgs
    {
        set
        {
            // Changing the count throws away any arguments already set.
            m_args = null;
            m_numArgs = value;
            m_dirty = true;
        }
    }


    private bool m_dirty = true;
    private string m_text = null;
    [SerializeField]
    private string m_id = null;

    private object[] m_args = null;
    [SerializeField]
    private int m_numArgs = 0;


    void BuildString()
    {
        // An ID containing the debug prefix skips lookup and is shown as '#' followed by the ID
        // with the prefix removed. Otherwise the looked-up text is formatted only when arguments
        // have been set.
        if( m_id.Contains( "ID_Dbg_" ) )
        {
            m_text = m_id;
            m_text = "#" + m_text.Replace( "ID_Dbg_", string.Empty );   //<== Hashed debug strings remain, with the prefix removed.
        }
        else if( m_args != null && m_args.Length > 0 )
        {
            m_text = string.Format( Language.Get( m_id ), m_args );
        }
        else
        {
            m_text = Language.Get(m_id);
        }

        m_dirty = false;
    }

}
