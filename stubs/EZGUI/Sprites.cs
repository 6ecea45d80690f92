// Stand-in for EZ GUI's SM2 sprite classes (SpriteRoot, SpriteBase, AutoSpriteBase, PackedSprite, UVAnimation, TextureAnim): they keep size, colour, hidden state and the current animation; nothing is drawn.
using UnityEngine;

public class UVAnimation
{
	public string name;
	public int index;

	public UVAnimation()
	{
	}

	public UVAnimation(string _name)
	{
		name = _name;
	}
}

public class TextureAnim
{
	public string name;

	public TextureAnim()
	{
	}

	public TextureAnim(string _name)
	{
		name = _name;
	}
}

public abstract class SpriteRoot : MonoBehaviour
{
	public float width;
	public float height;
	public Color color = Color.white;
	protected bool m_hidden;

	public virtual Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public virtual void SetColor(Color c)
	{
		color = c;
	}

	public virtual void SetSize(float _width, float _height)
	{
		width = _width;
		height = _height;
	}

	public virtual void Hide(bool tf)
	{
		m_hidden = tf;
	}

	public bool IsHidden()
	{
		return m_hidden;
	}
}

public abstract class SpriteBase : SpriteRoot
{
	public int defaultAnim;
}

public abstract class AutoSpriteBase : SpriteBase
{
	public UVAnimation[] animations = new UVAnimation[0];
	protected int m_curAnimIndex = -1;

	public UVAnimation GetAnim(string _name)
	{
		int index = FindAnim(_name);
		return index >= 0 ? animations[index] : null;
	}

	public void PlayAnim(int index)
	{
		UpdateIndices();
		m_curAnimIndex = index;
	}

	public void PlayAnim(string _name)
	{
		int index = FindAnim(_name);
		if (index >= 0)
		{
			PlayAnim(index);
		}
		else
		{
			Debug.LogWarning("Animation \"" + _name + "\" not found on " + name);
		}
	}

	public void PlayAnim(UVAnimation anim)
	{
		if (anim == null)
			return;
		UpdateIndices();
		m_curAnimIndex = anim.index;
	}

	public void StopAnim()
	{
	}

	// Stand-in only: the index last passed to PlayAnim (also when no such animation exists), -1 before any.
	public int CurAnimIndex
	{
		get { return m_curAnimIndex; }
	}

	private int FindAnim(string _name)
	{
		UpdateIndices();
		if (animations != null)
		{
			for (int i = 0; i < animations.Length; ++i)
			{
				if (animations[i] != null && animations[i].name == _name)
					return i;
			}
		}
		return -1;
	}

	private void UpdateIndices()
	{
		if (animations == null)
			return;
		for (int i = 0; i < animations.Length; ++i)
		{
			if (animations[i] != null)
				animations[i].index = i;
		}
	}
}

public class PackedSprite : AutoSpriteBase
{
}
