/*
 * Serialisable asset holding a width, a height and a raw byte array.
 */
using UnityEngine;

public class TextureA8 : ScriptableObject
{
	public int m_width;

	public int m_height;

	public byte[] m_data;
}
