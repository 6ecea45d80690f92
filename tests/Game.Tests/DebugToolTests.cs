using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Xunit;

// The debug launcher and overlays, and the debug actions.
public class DebugToolTests : GameTest
{
	public override void Dispose()
	{
		GUI.click = null;
		GUI.skin = null;
		GUI.color = Color.white;
		GUI.matrix = Matrix4x4.identity;
		YieldCache.Evict();
		base.Dispose();
	}

	static GUISkin Skin()
	{
		GUISkin skin = ScriptableObject.CreateInstance<GUISkin>();
		skin.customStyles = new[] { new GUIStyle("Title"), new GUIStyle("MenuLabel") };
		return skin;
	}

	static void ClickOnGUI(GameObject _go, float _x, float _y)
	{
		GUI.click = new Vector2(_x, _y);
		_go.SendMessage("OnGUI");
	}

	//============================================================
	// 1. Debug launcher and overlays
	//============================================================

	// The launcher's buttons (clicked where MenuScript draws them): humans and AI players share at most 4 places; a track
	// button loads its level; Quit quits.
	[Fact]
	public void MenuScriptSetsThePlayersAndLoadsTheChosenTrack()
	{
		GameObject go = new GameObject("Menu");
		go.SetActive(false);
		go.AddComponent<MenuScript>().guiSkin = Skin();
		go.SetActive(true);
		Engine.Frame();
		PersistentState state = PersistentState.Get();
		Assert.Equal(1, state.numPlayersToSpawn);
		Assert.Equal(3, state.numAIPlayersToSpawn);

		ClickOnGUI(go, 690, 310);		// humans +
		Assert.Equal(2, state.numPlayersToSpawn);
		Assert.Equal(2, state.numAIPlayersToSpawn);
		ClickOnGUI(go, 430, 460);		// AI -
		ClickOnGUI(go, 430, 460);
		ClickOnGUI(go, 430, 460);
		Assert.Equal(0, state.numAIPlayersToSpawn);
		ClickOnGUI(go, 430, 310);		// humans -: one stays while there is no AI
		ClickOnGUI(go, 430, 310);
		Assert.Equal(1, state.numPlayersToSpawn);
		ClickOnGUI(go, 690, 460);		// AI + up to the 3 places left
		ClickOnGUI(go, 690, 460);
		ClickOnGUI(go, 690, 460);
		ClickOnGUI(go, 690, 460);
		Assert.Equal(4, state.numAIPlayersToSpawn);
		Assert.Equal(0, state.numPlayersToSpawn);

		ClickOnGUI(go, 900, 420);		// "Track 1"
		Engine.Frame();
		Assert.Equal("Track_1", Application.loadedLevelName);
		Assert.True(state != null);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void MenuScriptQuits()
	{
		GameObject go = new GameObject("Menu");
		go.SetActive(false);
		go.AddComponent<MenuScript>().guiSkin = Skin();
		go.SetActive(true);
		Engine.Frame();
		ClickOnGUI(go, 900, 1050);
		Assert.True(Engine.QuitRequested);
	}

	// GUIScript hands its OnGUI to what registers with every GUIScript in the scene; without a skin it draws nothing;
	// the Menu key returns to the launcher.
	[Fact]
	public void GUIScriptCallsWhatRegisteredAndMenuKeyLoadsTheMenu()
	{
		GameObject a = new GameObject("GUI_A");
		GUIScript first = a.AddComponent<GUIScript>();
		first.guiSkin = Skin();
		GameObject b = new GameObject("GUI_B");
		b.AddComponent<GUIScript>();
		int calls = 0;
		GUIScript.DoGUI draw = () => ++calls;
		GUIScript.Register(draw);
		a.SendMessage("OnGUI");
		b.SendMessage("OnGUI");
		Assert.Equal(1, calls);
		GUIScript.Unregister(draw);
		a.SendMessage("OnGUI");
		Assert.Equal(1, calls);

		Input.SetKey(KeyCode.Menu, true);
		Engine.Frames(2);
		Assert.Equal("Menu", Application.loadedLevelName);
		Assert.Empty(Engine.Exceptions);
	}

	// The FPS display counts frames over its interval of real time and colours the rate (read at its second update:
	// the first also counts the frame of its Start, which took no time).
	[Theory]
	[InlineData(1f / 60f, "60.0", "green")]
	[InlineData(0.05f, "20.0", "yellow")]
	[InlineData(0.2f, "5.0", "red")]
	public void FPSDisplayShowsTheRateInItsColour(float _deltaTime, string _text, string _colour)
	{
		GameObject go = new GameObject("__FPSDisplay");
		InGameFPSDisplay display = go.AddComponent<InGameFPSDisplay>();
		display.updateInterval = 0.51f;
		Engine.Frames(Mathf.CeilToInt(1.5f / _deltaTime), _deltaTime);
		SpriteText text = go.GetComponent<SpriteText>();
		Assert.Equal(_text, text.Text);
		Assert.Equal(typeof(Color).GetProperty(_colour).GetValue(null), text.color);
	}

	// Keys (with an optional modifier) become messages broadcast to the target found by tag.
	[Fact]
	public void InputKeyToMessageBroadcastsOnKeyDown()
	{
		GameObject cube = new GameObject("Cube");
		cube.tag = "Player";
		CubeRotator rotator = new GameObject("Inner").AddComponent<CubeRotator>();
		rotator.transform.parent = cube.transform;
		GameObject go = new GameObject("Keys");
		go.SetActive(false);
		InputKeyToMessage keys = go.AddComponent<InputKeyToMessage>();
		keys.m_targetObjectTag = "Player";
		keys.m_messages = new[]
		{
			new InputKeyToMessage.InputMessagePair { m_key = KeyCode.P, m_modifier = KeyCode.None, m_messageName = "togglePauseRotation" },
			new InputKeyToMessage.InputMessagePair { m_key = KeyCode.R, m_modifier = KeyCode.LeftShift, m_messageName = "togglePauseRotation" },
		};
		go.SetActive(true);
		Engine.Frame();

		Input.SetKey(KeyCode.P, true);
		Engine.Frames(3);
		Assert.Single(Engine.Logged, "toggle pause");
		Input.SetKey(KeyCode.R, true);
		Engine.Frame();
		Assert.Single(Engine.Logged, "toggle pause");
		Input.SetKey(KeyCode.R, false);
		Engine.Frame();
		Input.SetKey(KeyCode.LeftShift, true);
		Input.SetKey(KeyCode.R, true);
		Engine.Frame();
		Assert.Equal(2, Engine.Logged.Count(l => l == "toggle pause"));
		Assert.Empty(Engine.Exceptions);
	}

	//============================================================
	// 2. Debug actions
	//============================================================

	// DeactivateTest hides (or deletes) its object where the named bool setting is false; a name that is no setting is
	// logged and leaves the object alone; an empty class name means AppSettings.
	[Theory]
	[InlineData("", "SupportsResultSharing", false, "hidden")]
	[InlineData("AppSettings", "SupportsWebBrowser", true, "deleted")]
	[InlineData("Settings", "DynamicCamera", true, "kept")]
	[InlineData("AppSettings", "SupportsTeleport", true, "kept")]
	public void DeactivateTestFollowsTheSetting(string _class, string _property, bool _delete, string _outcome)
	{
		GameObject go = new GameObject("ShareButton");
		go.SetActive(false);
		GameObject child = new GameObject("Label");
		child.transform.parent = go.transform;
		DeactivateTest test = go.AddComponent<DeactivateTest>();
		test.m_className = _class;
		test.m_methodName = _property;
		test.m_delete = _delete;
		go.SetActive(true);
		Engine.Frame();
		Assert.Equal(_outcome == "deleted", go == null);
		if (_outcome != "deleted")
		{
			Assert.Equal(_outcome == "kept", go.activeSelf);
			Assert.Equal(_outcome == "kept", child.activeSelf);
		}
		Assert.Equal(_property == "SupportsTeleport", Engine.Logged.Contains("SupportsTeleport does not exist on AppSettings"));
		Assert.Empty(Engine.Exceptions);
	}

	// DeactivateBoosts switches off the boost boxes of the early generations, and tagged objects that are no boost box.
	[Fact]
	public void DeactivateBoostsSwitchesOffTheEarlyGenerations()
	{
		GameObject[] boxes = new GameObject[4];
		for (int i = 0; i < boxes.Length; ++i)
		{
			boxes[i] = new GameObject("Boost" + i);
			boxes[i].tag = "BoostBox";
			if (i < 3)
				boxes[i].AddComponent<BoostBox>().m_generation = i;
		}
		new GameObject("Debug").AddComponent<DeactivateBoosts>().m_generationsToDeactivate = 1;
		Engine.Frame();
		Assert.Equal(new[] { false, false, true, false }, boxes.Select(b => b.activeSelf));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CreatePrefabChildPlacesACopyOfThePrefabUnderItself()
	{
		GameObject prefab = Engine.CreateAsset("Marker");
		prefab.transform.localPosition = new Vector3(1f, 2f, 3f);
		prefab.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
		new GameObject("MarkerChild").AddComponent<CubeRotator>().transform.parent = prefab.transform;
		GameObject parent = new GameObject("Holder");
		parent.transform.position = new Vector3(10f, 0f, 0f);
		parent.AddComponent<CreatePrefabChild>().m_prefab = prefab;
		Engine.Frame();

		Transform copy = parent.transform.GetChild(0);
		Assert.Equal("Marker(Clone)", copy.name);
		Assert.Equal(new Vector3(11f, 2f, 3f), copy.position);
		Assert.Equal(90f, copy.eulerAngles.y, 3);
		Assert.NotNull(copy.GetComponentInChildren<CubeRotator>());
		Assert.Empty(Engine.Exceptions);
	}

	// DropFramerate holds each Update and FixedUpdate for the time asked.
	[Fact]
	public void DropFramerateSlowsEachFrame()
	{
		GameObject go = new GameObject("Drop");
		go.SetActive(false);
		DropFramerate drop = go.AddComponent<DropFramerate>();
		drop.m_updateMilliseconds = 30;
		drop.m_fixedUpdateMilliseconds = 10;
		go.SetActive(true);
		Stopwatch watch = Stopwatch.StartNew();
		Engine.Frames(2, 0.02f);
		Assert.InRange(watch.ElapsedMilliseconds, 2 * (30 + 10), 5000);
	}

	// DebugGarbageCollection warns of each collection, by generation, and of the memory it freed.
	[Fact]
	public void DebugGarbageCollectionWarnsOfCollections()
	{
		new GameObject("GC").AddComponent<DebugGarbageCollection>();
		byte[][] garbage = Enumerable.Range(0, 64).Select(i => new byte[64 * 1024]).ToArray();
		Engine.Frame();
		GC.KeepAlive(garbage);
		garbage = null;
		GC.Collect();
		Engine.Frame();
		Assert.Contains(Engine.Logged, l => l.StartsWith("Warning: ") && l.Contains(" Garbage Collection(s) at ") && l.EndsWith("s (Gen 2)"));
		Assert.Contains(Engine.Logged, l => l.StartsWith("Warning: GC mem delta "));
	}

	// Waits are cached by 10 ms steps, up to 128 of them; a cached wait lasts its rounded time.
	[Fact]
	public void YieldCacheSharesWaitsByTenMillisecondSteps()
	{
		YieldCache.Evict();
		WaitForSeconds wait = YieldCache.WaitForSeconds(0.25f);
		Assert.Same(wait, YieldCache.WaitForSeconds(0.254f));
		Assert.NotSame(wait, YieldCache.WaitForSeconds(0.256f));
		for (int i = 0; i < 200; ++i)
			YieldCache.WaitForSeconds(1f + i * 0.01f);
		Assert.NotSame(YieldCache.WaitForSeconds(3.5f), YieldCache.WaitForSeconds(3.5f));
		Assert.Same(wait, YieldCache.WaitForSeconds(0.25f));

		GameObject go = new GameObject("Waiter");
		bool done = false;
		go.AddComponent<CubeRotator>().StartCoroutine(Wait(YieldCache.WaitForSeconds(0.254f), () => done = true));
		Engine.Frames(2, 0.1f);
		Assert.False(done);
		Engine.Frame(0.1f);
		Assert.True(done);
	}

	static IEnumerator Wait(object _wait, Action _then)
	{
		yield return _wait;
		_then();
	}

	// The game's Debug wrapper forwards to the engine's log; its asserts exist only in the editor.
	[Fact]
	public void DebugWrapperForwardsTheLogAndDropsAssertsOutsideTheEditor()
	{
		Debug.Log("one");
		Debug.LogWarning("two");
		Debug.LogError("three", null);
		Debug.Assert(false, "four");
		Assert.Equal(new[] { "one", "Warning: two", "Error: three" }, Engine.Logged);
		Assert.Equal(UnityEngine.Debug.isDebugBuild, Debug.isDebugBuild);
	}

	// Nothing enables the profiler replacement: PersistentState starts no profile reporter; one added by hand stays
	// across levels.
	[Fact]
	public void ProfileReporterOnlyWhenAddedAndItSurvivesLevels()
	{
		PersistentState.Get();
		Assert.Null(GameObject.Find("__ProfileReporter"));
		GameObject go = new GameObject("__ProfileReporter");
		go.AddComponent(typeof(PersistentState).Assembly.GetType("ProfileReporter"));
		Application.LoadLevel("Track_1");
		Engine.Frames(3);
		Assert.NotNull(GameObject.Find("__ProfileReporter"));
		Assert.Empty(Engine.Exceptions);
	}
}
