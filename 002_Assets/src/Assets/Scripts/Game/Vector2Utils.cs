using UnityEngine;

public static class Vector2Utils
{
	public static Vector2 LerpNoClamp(Vector2 _from, Vector2 _to, float _t)
	{
		return new Vector2(_from.x + (_to.x - _from.x) * _t, _from.y + (_to.y - _from.y) * _t);
	}
}
