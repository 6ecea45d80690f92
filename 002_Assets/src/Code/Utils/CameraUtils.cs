using UnityEngine;

public static class CameraUtils
{
	public static float CalculateDistanceToBounds(Bounds _bounds, Vector3 _viewOffset, Camera _camera, float _minHeight, float _maxHeight)
	{
		float halfFov = Mathf.Deg2Rad * _camera.fieldOfView * 0.5f;
		float aspect = _camera.aspect;

		// Height needed to fit the z extent in the vertical field of view and the x extent in the
		// horizontal one; the larger wins.
		float heightToFitZ = _bounds.extents.z / Mathf.Tan(halfFov);
		float heightToFitX = _bounds.extents.x / (Mathf.Tan(halfFov) * aspect);
		float height = Mathf.Max(heightToFitZ, heightToFitX);

		height = Mathf.Clamp(height, _minHeight, _maxHeight);
		// Lifts the result above the top of the bounds, plus a small margin.
		height += _bounds.extents.y + 0.25f;

		// Calculate the camera distance from the bounds by constructing a triangle from
		// the view offset vector and the height. Use angle to get the right angled point
		// along the vector.

		Vector3 viewOffsetDir = _viewOffset.normalized;
		float theta = Vector3.Angle(Vector3.up, viewOffsetDir) * Mathf.Deg2Rad;
		// Converts vertical height to distance along the view offset, e.g. 60° from up doubles it.
		height /= Mathf.Cos(theta);

		return height;
	}
}
