/*
 * These tests check the math helpers against values worked out by hand: easing curves at their
 * ends and middle, vector interpolation, and quaternions that turn one axis onto another. Vector2
 * and Vector3 come from the GodotSharp assembly through the extern alias.
 */
extern alias GodotSharp;
using Xunit;
using Vector2 = GodotSharp::Godot.Vector2;
using Vector3 = GodotSharp::Godot.Vector3;

public class MathTests
{
	[Fact]
	public void EasingCurvesRunFromZeroToOne()
	{
		foreach (var curve in new System.Func<float, float>[] { Easing.EaseInOutSine, Easing.EaseOutElastic, Easing.EaseOutBack, Easing.EaseInOutCubic })
		{
			Assert.Equal(0f, curve(0), 5);
			Assert.Equal(1f, curve(1), 5);
		}
		Assert.Equal(0.5f, Easing.EaseInOutSine(0.5f), 5);
		Assert.Equal(0.5f, Easing.EaseInOutCubic(0.5f), 5);
		// This is 4 × 0.2³ = 4 × 0.008, the first half of the cubic curve.
		Assert.Equal(0.032f, Easing.EaseInOutCubic(0.2f), 5);
		// The back curve overshoots past 1 before settling at 1.
		Assert.True(Easing.EaseOutBack(0.8f) > 1);
	}

	[Fact]
	public void VectorsLerpAndDirectionTurnsUpOntoIt()
	{
		Assert.Equal(new Vector2(1, 2), VectorUtils.Lerp(Vector2.Zero, new Vector2(2, 4), 0.5f));
		Assert.Equal(new Vector3(1, 2, 3), VectorUtils.Lerp(Vector3.Zero, new Vector3(4, 8, 12), 0.25f));
		// The rotation built for Right must carry the up axis onto Right.
		Assert.True((VectorUtils.DirectionToQuaternion(Vector3.Right) * Vector3.Up).IsEqualApprox(Vector3.Right));
	}

	// each forward takes another branch of the matrix to quaternion conversion
	[Theory]
	[InlineData(1, 0, 0, 0, 1, 0)]
	[InlineData(0, 0, -1, 0, 1, 0)]
	[InlineData(0, -1, 0, 1, 0, 0)]
	[InlineData(0, 1, 0, 0, 0, 1)]
	public void LookRotationTurnsBackOntoForward(float x, float y, float z, float upX, float upY, float upZ)
	{
		var forward = new Vector3(x, y, z);
		var rotation = VectorUtils.QuaternionLookRotation(forward, new Vector3(upX, upY, upZ));
		// Vector3.Back is (0, 0, 1), the axis that the look rotation turns onto the given forward.
		Assert.True((rotation * Vector3.Back).IsEqualApprox(forward));
	}
}
