/*
 * A palette asset that hands out a uniformly random colour from its list.
 */
using UnityEngine;

public class ColourPalette : ScriptableObject
{
	public Color[] m_colours;

	public Color RandomColour
	{
		get
		{
			if(m_colours == null || m_colours.Length == 0)
			{
				// Magenta flags a null or empty palette.
				return new Color(1.0f, 0.0f, 1.0f);
			}
			
			int i = UnityEngine.Random.Range(0, m_colours.Length);
			return m_colours[i];
		}
	}
}
