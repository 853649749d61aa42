/*
 * Holds a rack slot's world position and availability flag; the closeness checks require every
 * axis to differ by less than 0.01.
 */
using UnityEngine;

public class RackPosition
{
	public bool isAvailable;

	public Vector3 position { get; private set; }

	public RackPosition(Vector3 _pos, bool _isAvailable)
	{
		position = _pos;
		isAvailable = _isAvailable;
	}

	public static bool areFloatsReallyClose(float lhs, float rhs)
	{
		return Mathf.Abs(lhs - rhs) < 0.01f;
	}

	public bool isPositionReallyClose(Vector3 pos)
	{
		return Mathf.Abs(pos.x - position.x) < 0.01f && Mathf.Abs(pos.y - position.y) < 0.01f && Mathf.Abs(pos.z - position.z) < 0.01f;
	}
}
