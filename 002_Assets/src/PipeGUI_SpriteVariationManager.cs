/*
 * Increments one shared counter and sends it to every child sprite variation, and each child wraps
 * it to its own animation count.
 */
using UnityEngine;

public class PipeGUI_SpriteVariationManager : MonoBehaviour
{
	PipeGUI_SpriteVariation[]	m_sprites;
	int							m_animIndex;

	void Start()
	{
		m_sprites = GetComponentsInChildren<PipeGUI_SpriteVariation>();
	}

	public void SelectNewVariant()
	{
		m_animIndex++;

		if (m_sprites != null)
		{
			foreach (PipeGUI_SpriteVariation sprite in m_sprites)
			{
				sprite.SetAnimIndex(m_animIndex);
			}
		}
	}
}
