using System;
using UnityEngine;
using Xunit;

public class CameraTests : GameTest
{
	//=== cameras

	[Theory]
	[InlineData(1, 150f)]
	[InlineData(1, 100f)]
	[InlineData(3, 150f)]
	public void TheDynamicCameraFramesTheHumansInsideThePlayableArea(int _humanMask, float _areaSize)
	{
		RaceManager race = RaceScene.MakeRace(_humanMask, 4, AIDifficulty.Medium, _areaSize);
		DynamicCamera camera = DynamicCamera.Get;
		Assert.Same(camera.camera, MainCamera.Get);
		Assert.Null(GameObject.Find("Main Camera"));
		race.RaceEvent_StartRace(true);
		int humans = _humanMask == 1 ? 1 : 2;
		PhysicsVehicle[] v = new PhysicsVehicle[humans];
		float[] t = new float[humans];
		for (int i = 0; i < humans; ++i)
		{
			v[i] = (PhysicsVehicle)race.GetVehicle(i);
			t[i] = 0.45f + i * 0.3f;
		}
		int outside = 0;
		for (int f = 0; f < 360; ++f)
		{
			for (int i = 0; i < humans; ++i)
			{
				t[i] = Mathf.Repeat(t[i] + 30f * Time.fixedDeltaTime / v[i].CurrentTrackSpline.DsDtAtT(t[i]), 8f);
				RaceScenes.Place(v[i], t[i], 0f, 30f);
			}
			Engine.Frame();
			if (f % 30 == 29)
			{
				Vector3 position = camera.transform.position;
				Assert.Equal(humans == 1 ? 80f : 90f, camera.transform.eulerAngles.x, 1);
				Assert.InRange(position.y, 25f, 80f);
				Assert.InRange(Mathf.Max(Mathf.Abs(position.x), Mathf.Abs(position.z)), 0f, _areaSize * 0.5f);
				for (int i = 0; i < humans; ++i)
				{
					outside += camera.IsSphereInClipFrustum(v[i].Position, 2f) ? 0 : 1;
				}
			}
		}
		Assert.InRange(outside, _areaSize < 150f ? 1 : 0, _areaSize < 150f ? 3 : 0);
	}

	[Fact]
	public void AnUntrackedVehicleNoLongerMovesTheCamera()
	{
		RaceManager race = RaceScene.MakeRace(1, 2, AIDifficulty.Medium);
		race.RaceEvent_StartRace(true);
		PhysicsVehicle human = (PhysicsVehicle)race.GetVehicle(0);
		DynamicCamera camera = DynamicCamera.Get;
		camera.UntrackObject(race.GetVehicle(1));
		float t = RaceScenes.Drive(human, 0.45f, 0f, 30f, 60);
		Vector3 following = camera.transform.position;
		Assert.True(camera.IsSphereInClipFrustum(human.Position, 2f));
		camera.UntrackObject(human);
		RaceScenes.Drive(human, t, 0f, 30f, 60);
		Assert.Equal(following, camera.transform.position);
		Assert.False(camera.IsSphereInClipFrustum(human.Position, 2f));
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData(10f, 5f, 0f, 1f, 0f, 8.91f)]
	[InlineData(10f, 5f, 0f, 1f, -1f, 12.6f)]
	[InlineData(10f, 5f, 20f, 1f, 0f, 20.25f)]
	[InlineData(40f, 5f, 0f, 1f, 0f, 34.89f)]
	public void CameraUtilsFitsTheBoundsInTheView(float _x, float _z, float _minHeight, float _viewY, float _viewZ, float _distance)
	{
		Camera camera = new GameObject("Camera", typeof(Camera)).camera;
		camera.aspect = 2f;
		Bounds bounds = new Bounds(Vector3.zero, new Vector3(_x * 2f, 0f, _z * 2f));
		Assert.Equal(_distance, CameraUtils.CalculateDistanceToBounds(bounds, new Vector3(0f, _viewY, _viewZ), camera, _minHeight, 1000f), 2);
	}

	[Theory]
	[InlineData(0f)]
	[InlineData(90f)]
	public void TheStaticCameraLooksDownOnThePlayableAreaLinedUpWithIt(float _yaw)
	{
		GameObject area = new GameObject("PlayableArea", typeof(PlayableArea));
		area.tag = "PlayableArea";
		area.transform.position = new Vector3(5f, 0f, 10f);
		area.transform.rotation = Quaternion.Euler(0f, _yaw, 0f);
		area.transform.localScale = new Vector3(80f, 2f, 40f);
		Camera camera = new GameObject("Camera", typeof(Camera), typeof(StaticCamera)).camera;
		camera.aspect = 2f;
		Engine.Frames(2);
		Bounds bounds = new Bounds(area.transform.position, area.transform.localScale);
		float height = CameraUtils.CalculateDistanceToBounds(bounds, Vector3.up, camera, 1f, 1000f);
		Assert.Equal(new Vector3(5f, height, 10f), camera.transform.position);
		Assert.True(Vector3.Dot(camera.transform.forward, Vector3.down) > 0.999f);
		Assert.True(Vector3.Dot(camera.transform.up, area.transform.forward) > 0.999f, camera.transform.up + " " + area.transform.forward);
		camera.aspect = 1f;
		Engine.Frame();
		Assert.Equal(CameraUtils.CalculateDistanceToBounds(bounds, Vector3.up, camera, 1f, 1000f), camera.transform.position.y);
		Assert.True(camera.transform.position.y > height);
	}

	[Theory]
	[InlineData(false, false, CameraClearFlags.Skybox, "MainCamera")]
	[InlineData(true, false, CameraClearFlags.Nothing, "Untagged")]
	[InlineData(true, true, CameraClearFlags.Skybox, "Untagged")]
	public void TheUICameraStopsClearingOverAGameCamera(bool _gameCamera, bool _toTexture, CameraClearFlags _clear, string _tag)
	{
		if (_gameCamera)
		{
			Camera game = new GameObject("Game", typeof(Camera)).camera;
			game.tag = "MainCamera";
			game.targetTexture = _toTexture ? new RenderTexture(64, 64, 16) : null;
		}
		GameObject ui = new GameObject("UI", typeof(Camera));
		ui.tag = "MainCamera";
		ui.AddComponent<UICamera>();
		Engine.Frame();
		Assert.Equal(_clear, ui.camera.clearFlags);
		Assert.Equal(_tag, ui.tag);
		Assert.NotNull(ui.GetComponent<ScreenCapture>());
	}
}
