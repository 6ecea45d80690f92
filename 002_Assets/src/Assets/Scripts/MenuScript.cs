/*
 * Draws an immediate-mode menu, in the editor as well as in play, that edits the player setup held
 * in PersistentState, toggles camera settings and loads a chosen scene by name. Awake caches
 * styles and captions from the assigned skin, Start resets time and starts the fade, and Update
 * raises the fade alpha. OnGUI draws everything on a 1920x1200 layout scaled to the screen. Once a
 * level button is pressed, isLoading hides every control except the title and a loading label.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MenuScript : MonoBehaviour
{
	public GUISkin guiSkin;
	
	const int c_maxTotalPlayers = 4;
	
	GUIStyle titleStyle;
	GUIStyle menuLabelStyle;
	GUIStyle buttonStyle;
	
	GUIContent grappleRacerText;
	GUIContent loadingText;
	GUIContent playersText;
	GUIContent aiPlayersText;
	GUIContent plusText;
	GUIContent minusText;
	GUIContent[] aiOptionTexts;
	GUIContent trackText;
	GUIContent quitText;
	PersistentState persistentState;
	float alphaFade;
	bool isLoading;
	
	
	/// <summary>
	/// guiSkin must be assigned before Awake, because the styles are looked up from it here.
	/// </summary>
	void Awake()
	{
		useGUILayout = false;
		titleStyle = guiSkin.FindStyle("Title");
		menuLabelStyle = guiSkin.FindStyle("MenuLabel");
		buttonStyle = guiSkin.FindStyle("button");
		
		grappleRacerText = new GUIContent("Grapple Racer");
		loadingText = new GUIContent("Loading...");
		playersText = new GUIContent("Players");
		aiPlayersText = new GUIContent("AI Players");		
		plusText = new GUIContent("+");
		minusText = new GUIContent("-");
		aiOptionTexts = new GUIContent[] {new GUIContent("Easy"), new GUIContent("Medium"), new GUIContent("Hard") };
		trackText = new GUIContent("Track");
		quitText = new GUIContent("Quit");
	}
	
	
	void Start()
	{
		// Time runs at normal speed here whatever an earlier scene set, and a single frame's delta
		// is capped at 0.1 s.
		Time.timeScale = 1.0f;
		Time.maximumDeltaTime = 0.1f;
		
		persistentState = PersistentState.Get();
		// In the editor the menu is drawn fully opaque; in play it fades in from transparent.
		alphaFade = Application.isPlaying ? 0.0f : 1.0f;
		isLoading = false;
	}
	
	
	void OnDestroy()
	{
		guiSkin = null;
		persistentState = null;
		System.GC.Collect();
	}
	
	
	void Update()
	{
		// Alpha rises by 2 per second, so the fade completes in 0.5 s and is then clamped at 1.
		float alphaDelta = Time.deltaTime * 2.0f;
		alphaFade = Mathf.Min(1.0f, alphaFade + alphaDelta );
	}
	
	
	void OnGUI()
	{
		GUI.skin = guiSkin;
		// The layout is authored for 1920x1200. For example, on a 960x600 screen everything is
		// drawn at half size.
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Screen.width/1920.0f,Screen.height/1200.0f,1.0f));
		
		Color guiColor = GUI.color;
		guiColor.a = alphaFade;
		GUI.color = guiColor;
		
		GUI.Label(new Rect(800,50,300,100), grappleRacerText, titleStyle);
		
		if ( isLoading )
		{
			GUI.Label(new Rect(800,500,300,100), loadingText, titleStyle);
			return;
		}
		
		if ( persistentState != null )
		{	
			// Humans
			GUI.Label(new Rect(400, 200, 300,100), playersText, menuLabelStyle);
			if (GUI.Button(new Rect(400, 280, 60, 60), minusText, buttonStyle))
			{
				// If there are any AI players, we can continue to reduce the number of humans.
				// Otherwise keep at least one human player going...
				int minPlayers = (persistentState.numAIPlayersToSpawn > 0) ? 0 : 1;
				// The human count can reach 0 only while at least one AI player exists. For
				// example, 1 human with 0 AI stays at 1.
				persistentState.numPlayersToSpawn = Mathf.Max(minPlayers, persistentState.numPlayersToSpawn - 1);				
			}
			GUI.Label(new Rect(400, 250, 300,100), persistentState.numPlayersToSpawn.ToString(), menuLabelStyle);
			if (GUI.Button(new Rect(660, 280, 60, 60), plusText, buttonStyle))
			{
				// Raising the human count clamps the AI count so the total stays at most 4. For
				// example, 3 humans and 1 AI become 4 humans and 0 AI.
				persistentState.numPlayersToSpawn = Mathf.Min(c_maxTotalPlayers, persistentState.numPlayersToSpawn + 1);
				
				// Ensure total doesn't exceed max.
				int maxAI = c_maxTotalPlayers - persistentState.numPlayersToSpawn;
				persistentState.numAIPlayersToSpawn = System.Math.Min(maxAI, persistentState.numAIPlayersToSpawn);
			}
			
			// AI
			GUI.Label(new Rect(400, 350, 300,100), aiPlayersText, menuLabelStyle);
			if (GUI.Button(new Rect(400, 430, 60, 60), minusText, buttonStyle))
			{
				// If there are any humans, we can continue to reduce the number of AI.
				// Otherwise keep at least one AI player going...
				int minPlayers = (persistentState.numPlayersToSpawn > 0) ? 0 : 1;
				// The same rule mirrored: the AI count can drop to 0 only while there is at least
				// one human.
				persistentState.numAIPlayersToSpawn = Mathf.Max(minPlayers, persistentState.numAIPlayersToSpawn - 1);				
			}
			GUI.Label(new Rect(400, 400, 300,100), persistentState.numAIPlayersToSpawn.ToString(), menuLabelStyle);
			if (GUI.Button(new Rect(660, 430, 60, 60), plusText, buttonStyle))
			{
				persistentState.numAIPlayersToSpawn = Mathf.Min(c_maxTotalPlayers, persistentState.numAIPlayersToSpawn + 1);
				
				// Raising the AI count likewise clamps the human count so the total stays at most
				// 4.
				int maxHuman = c_maxTotalPlayers - persistentState.numAIPlayersToSpawn;
				persistentState.numPlayersToSpawn = System.Math.Min(maxHuman, persistentState.numPlayersToSpawn);
			}

			// The grid index 0 to 2 is cast straight to AIDifficulty, so the enum's values must
			// line up with the Easy, Medium and Hard captions.
			persistentState.aiDifficulty = (AIDifficulty)GUI.SelectionGrid(new Rect(400, 540, 300, 200), (int)persistentState.aiDifficulty, aiOptionTexts, 1);
			
			int toggleYpos = 820;
			const int toggleIncrement = 80;
			
			// These toggles write back to the settings on every OnGUI call, not only when a value
			// changes.
			Settings.DynamicCamera = GUI.Toggle(new Rect(400, toggleYpos, 300, 100), Settings.DynamicCamera, "Dynamic Camera");
			toggleYpos += toggleIncrement;
			Settings.DynamicCameraTrackAI = GUI.Toggle(new Rect(400, toggleYpos, 300, 100), Settings.DynamicCameraTrackAI, "Track AI Players");
			toggleYpos += toggleIncrement;
			persistentState.m_aiControlHumans = GUI.Toggle(new Rect(400, toggleYpos, 300, 100), persistentState.m_aiControlHumans, "AI Control Humans");
			toggleYpos += toggleIncrement;
		}
		
		// Each name is passed to Application.LoadLevel, so it must be a scene included in the
		// build; underscores are shown as spaces on the buttons.
		string[] levels = new string[] { "TitleScreen",
										 "Track_Tutorial_1.3_Blockout", 
										 "Track_1",
										 "Track_DJS_1",
										 "Track_MAH_1",
										 "Track_MAH_2",
										 "Track_MAH_3",
										 "Track_MAH_4",
										 "Track_MJS_1",
										 "Track_MJS_2",
										 "Track_TJH_2_Blockout",
										 "Track_TJH_3",
										 "Track_1_Blockout",
										 "SoakTest"}; 
		
		float buttonX = 800;
		float buttonBaseY = 250;
		float buttonHorizontalSpacing = 400;
		float buttonVerticalSpacing = 60;		
		int buttonsPerColumn = 5;
		
		float x = buttonX;
		float y = buttonBaseY;
		int count = 0;
		for( int i = 0; i < levels.Length; i++ )
		{
			string label = levels[i];
			label = label.Replace('_', ' ');
			
			// Every button is sized from the Track caption plus fixed padding, not from its own
			// label.
			Vector2 size = buttonStyle.CalcSize(trackText);
			if ( GUI.Button(new Rect(x, y,size.x+200,size.y+30), label, buttonStyle))
			{
				// Setting isLoading makes later OnGUI calls draw only the title and the loading
				// text.
				isLoading = true;
				Application.LoadLevel(levels[i]);
			}
			
			y += size.y + buttonVerticalSpacing;
			count++;
			
			// count is tested after it is incremented, so each column holds six buttons before x
			// moves right by 400.
			if( count > buttonsPerColumn )
			{
				x += buttonHorizontalSpacing;
				y = buttonBaseY;
				count = 0;
			}
		}
		
		if ( GUI.Button(new Rect(buttonX,1000, 300, 100), quitText, buttonStyle) )
		{
			Application.Quit();
		}
	}
}
