using Godot;
using System;
using Vector2 = Godot.Vector2;


public static class VectorUtils
{
	public static Vector2 Lerp(Vector2 a, Vector2 b, float value)
	{
		return new Vector2(Mathf.Lerp(a.X, b.X, value), Mathf.Lerp(a.Y, b.Y, value));
	}

	public static Vector3 Lerp(Vector3 a, Vector3 b, float value)
	{
		return new Vector3(Mathf.Lerp(a.X, b.X, value), Mathf.Lerp(a.Y, b.Y, value), Mathf.Lerp(a.Z, b.Z, value));
	}

	public static Quaternion DirectionToQuaternion(Vector3 direction)
	{
		var localUp = Vector3.Up ;
		var localForward = direction;

		var rotationAxis = localUp.Cross (localForward).Normalized ();
		var dot = localUp.AngleTo (localForward);
		var parentToOrienter = new Quaternion(rotationAxis, dot);	

		return parentToOrienter;
	}

	public static Quaternion QuaternionLookRotation(Vector3 forward, Vector3 up)
	{
		// Normalize Vectors
		Vector3 vector = forward.Normalized();
		Vector3 vector2 = up.Cross(vector).Normalized();
		Vector3 vector3 = vector.Cross(vector2);
		float m00 = vector2.X;
		float m01 = vector2.Y;
		float m02 = vector2.Z;
		float m10 = vector3.X;
		float m11 = vector3.Y;
		float m12 = vector3.Z;
		float m20 = vector.X;
		float m21 = vector.Y;
		float m22 = vector.Z;

		float sum = m00 + m11 + m22;
		var quaternion = new Quaternion();
		if (sum > 0f)
		{
			float num = (float)Math.Sqrt(sum + 1f);
			quaternion.W = num * 0.5f;
			num = 0.5f / num;
			quaternion.X = (m12 - m21) * num;
			quaternion.Y = (m20 - m02) * num;
			quaternion.Z = (m01 - m10) * num;
			return quaternion;
		}
		if (m00 >= m11 && m00 >= m22)
		{
			float num10 = (float)Math.Sqrt(1f + m00 - m11 - m22);
			float num8 = 0.5f / num10;
			quaternion.X = 0.5f * num10;
			quaternion.Y = (m01 + m10) * num8;
			quaternion.Z = (m02 + m20) * num8;
			quaternion.W = (m12 - m21) * num8;
			return quaternion;
		}
		if (m11 > m22)
		{
			float num9 = (float)Math.Sqrt(1f + m11 - m00 - m22);
			float num7 = 0.5f / num9;
			quaternion.X = (m10 + m01) * num7;
			quaternion.Y = 0.5f * num9;
			quaternion.Z = (m21 + m12) * num7;
			quaternion.W = (m20 - m02) * num7;
			return quaternion;
		}
		float num6 = (float)Math.Sqrt(1f + m22 - m00 - m11);
		float num5 = 0.5f / num6;
		quaternion.X = (m20 + m02) * num5;
		quaternion.Y = (m21 + m12) * num5;
		quaternion.Z = 0.5f * num6;
		quaternion.W = (m01 - m10) * num5;
		return quaternion;
	}
}
