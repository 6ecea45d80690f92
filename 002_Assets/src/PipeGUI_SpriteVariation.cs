/*
 * Plays a chosen sprite animation, wraps the index by the animation count, and replays the last
 * choice when the object is re-enabled.
 */
using UnityEngine;

public class PipeGUI_SpriteVariation : MonoBehaviour
{
	PackedSprite m_sprite	= null;
	int	m_lastIndex			= 0;

	void Start()
	{
		m_sprite = GetComponent<PackedSprite>();
	}
	
	public void SetAnimIndex(int _index)
	{
		m_lastIndex = _index;
		if (m_sprite != null)
		{
			int numAnims = m_sprite.animations.Length;
			// With 3 animations, an index of 5 plays animation 2.
			int index = _index%numAnims;
			m_sprite.PlayAnim(index);
			m_sprite.defaultAnim = index;
		}
	}

	void OnEnable()
	{
		SetAnimIndex(m_lastIndex);
	}
}
