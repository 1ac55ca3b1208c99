/*
 * Provides component-wise interpolation for vectors and builds rotation quaternions from direction
 * vectors. DirectionToQuaternion rotates the up axis onto a given direction using an axis-angle
 * pair. QuaternionLookRotation builds an orthonormal basis from forward and up, then converts that
 * rotation matrix to a quaternion, choosing the formula branch by the matrix trace or its largest
 * diagonal element.
 */
using Godot;
using System;
using Vector2 = Godot.Vector2;


public static class VectorUtils
{
	/// <summary>
	/// value is not clamped, so 2 extrapolates past b.
	/// </summary>
	public static Vector2 Lerp(Vector2 a, Vector2 b, float value)
	{
		return new Vector2(Mathf.Lerp(a.X, b.X, value), Mathf.Lerp(a.Y, b.Y, value));
	}

	public static Vector3 Lerp(Vector3 a, Vector3 b, float value)
	{
		return new Vector3(Mathf.Lerp(a.X, b.X, value), Mathf.Lerp(a.Y, b.Y, value), Mathf.Lerp(a.Z, b.Z, value));
	}

	/// <summary>
	/// The axis is Up × direction and the angle is the angle between them; a direction parallel to
	/// Up gives a zero cross product and so no usable axis.
	/// </summary>
	public static Quaternion DirectionToQuaternion(Vector3 direction)
	{
		var localUp = Vector3.Up ;
		var localForward = direction;

		var rotationAxis = localUp.Cross (localForward).Normalized ();
		var dot = localUp.AngleTo (localForward);
		var parentToOrienter = new Quaternion(rotationAxis, dot);	

		return parentToOrienter;
	}

	/// <summary>
	/// Rows m0*, m1* and m2* are the x, y and z axes; an up vector parallel to forward makes xAxis
	/// zero.
	/// </summary>
	public static Quaternion QuaternionLookRotation(Vector3 forward, Vector3 up)
	{
		// Normalize Vectors
		Vector3 zAxis = forward.Normalized();
		Vector3 xAxis = up.Cross(zAxis).Normalized();
		Vector3 yAxis = zAxis.Cross(xAxis);
		float m00 = xAxis.X;
		float m01 = xAxis.Y;
		float m02 = xAxis.Z;
		float m10 = yAxis.X;
		float m11 = yAxis.Y;
		float m12 = yAxis.Z;
		float m20 = zAxis.X;
		float m21 = zAxis.Y;
		float m22 = zAxis.Z;

		// For forward (0,0,1) and up (0,1,0), the axes are the unit axes and sum is 3, so num is
		// 2, W is 1 and the other components are 0, giving the identity.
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
		// Otherwise the largest diagonal element is used, keeping the square-root argument well
		// above zero.
		if (m00 >= m11 && m00 >= m22)
		{
			float xRoot = (float)Math.Sqrt(1f + m00 - m11 - m22);
			float xScale = 0.5f / xRoot;
			quaternion.X = 0.5f * xRoot;
			quaternion.Y = (m01 + m10) * xScale;
			quaternion.Z = (m02 + m20) * xScale;
			quaternion.W = (m12 - m21) * xScale;
			return quaternion;
		}
		if (m11 > m22)
		{
			float yRoot = (float)Math.Sqrt(1f + m11 - m00 - m22);
			float yScale = 0.5f / yRoot;
			quaternion.X = (m10 + m01) * yScale;
			quaternion.Y = 0.5f * yRoot;
			quaternion.Z = (m21 + m12) * yScale;
			quaternion.W = (m20 - m02) * yScale;
			return quaternion;
		}
		float zRoot = (float)Math.Sqrt(1f + m22 - m00 - m11);
		float zScale = 0.5f / zRoot;
		quaternion.X = (m20 + m02) * zScale;
		quaternion.Y = (m21 + m12) * zScale;
		quaternion.Z = 0.5f * zRoot;
		quaternion.W = (m01 - m10) * zScale;
		return quaternion;
	}
}
