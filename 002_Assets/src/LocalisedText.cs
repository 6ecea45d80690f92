using UnityEngine;

[AddComponentMenu("GUI/Localised Text")]
public class LocalisedText : MonoBehaviour
{
	public	LocString					m_locString = null;
	public	SpriteText					m_text = null;

	// Use this for initialization
	void Start()
	{
		if( m_text == null )
		{
			// Falls back to a SpriteText on the same object when none is assigned.
			m_text = GetComponent<SpriteText>() as SpriteText;
		}

		Refresh();
	}

	/// <summary>
	/// Sets the text ID.
	/// </summary>
	/// <param name='_id'>
	/// _id.
	/// </param>
	public void SetTextID( string _id )
	{
		m_locString.ID = _id;

		Refresh();
	}

	/// <summary>
	/// Refresh text.
	/// </summary>
	public void Refresh()
	{
		if( m_text != null )
		{
			m_text.Text = m_locString.Text;
		}
	}

	// Param indexed access
	public object this[ int index ]
	{
		set
		{
			// Each indexed assignment rebuilds and reapplies the whole text.
			m_locString[index] = value;

			m_text.Text = m_locString.Text;
		}
	}
}
