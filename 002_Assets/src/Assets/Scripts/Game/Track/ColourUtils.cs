using UnityEngine;

public static class ColourUtils
{
	public static Color LerpNoClamp(Color _from, Color _to, float _t)
	{
		return new Color(
			_from.r + (_to.r - _from.r) * _t,
			_from.g + (_to.g - _from.g) * _t,
			_from.b + (_to.b - _from.b) * _t,
			_from.a + (_to.a - _from.a) * _t);
	}
}
