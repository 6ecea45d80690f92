using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Sound banks (AudioManager's pool, AudioPlayer, AudioObject, AudioBank, the GUI triggers) and music
// (MusicPlayer, Playlist, MusicTrack, BackgroundAudio).
public class AudioTests : GameTest
{
	//=== helpers

	static AudioClip Clip(string _name, float _seconds) { return AudioClip.Create(_name, (int)(_seconds * 44100), 2, 44100, false, false); }

	static AudioBank Bank(int _priority, bool _interrupt, float _seconds, params string[] _clips)
	{
		AudioBank bank = ScriptableObject.CreateInstance<AudioBank>();
		bank.m_priority = _priority;
		bank.m_interuptEqualPriority = _interrupt;
		bank.m_clips = new AudioBank.Clip[_clips.Length];
		for (int i = 0; i < _clips.Length; ++i)
			bank.m_clips[i] = new AudioBank.Clip { m_clip = _clips[i] == null ? null : Clip(_clips[i], _seconds), m_volumeScale = 1.0f };
		return bank;
	}

	// The pool's sources that are playing
	static List<AudioSource> Playing()
	{
		List<AudioSource> playing = new List<AudioSource>();
		foreach (AudioSource source in GameObject.Find("/__AudioManager").GetComponentsInChildren<AudioSource>(true))
			if (source.gameObject.activeSelf && source.isPlaying)
				playing.Add(source);
		return playing;
	}

	static AudioPlayer MakePlayer(Vector3 _position)
	{
		GameObject go = new GameObject("Car");
		go.transform.position = _position;
		return go.AddComponent<AudioPlayer>();
	}

	//=== sound banks

	[Fact]
	public void AudioPlayerPlaysBankClipsFromThePoolAndFreesThemWhenDone()
	{
		AudioBank bank = Bank(100, false, 1.0f, "a", "b", "c");
		bank.m_clips[1].m_volumeScale = 0.5f;
		bank.m_volumeScale = 0.8f;
		bank.m_pitch = 1.5f;
		AudioPlayer player = MakePlayer(new Vector3(1, 2, 3));
		Transform pool = GameObject.Find("/__AudioManager").transform;
		Assert.Equal(12, pool.childCount);
		Assert.Empty(Playing());

		Assert.True(player.PlayRandomClip(bank, 0.5f, 2.0f));
		AudioSource source = Playing()[0];
		Assert.Equal(3.0f, source.pitch);
		Assert.Equal(source.clip.name == "b" ? 0.2f : 0.4f, source.volume, 5);
		Assert.Equal(100, source.priority);
		Assert.False(source.ignoreListenerVolume);
		Assert.Equal(AudioRolloffMode.Linear, source.rolloffMode);
		Assert.Equal(200.0f, source.maxDistance);
		Assert.Equal(new Vector3(1, 2, 3), source.transform.position);
		// The sound follows its player
		player.transform.position = new Vector3(0, 0, 9);
		Engine.Frame();
		Assert.Equal(new Vector3(0, 0, 9), source.transform.position);

		// Never the same clip twice in a row
		string last = source.clip.name;
		for (int i = 0; i < 6; ++i)
		{
			Assert.True(player.PlayRandomClip(bank));
			string name = Playing().Find(s => s.time == 0.0f).clip.name;
			Assert.NotEqual(last, name);
			last = name;
		}
		Assert.Equal(7, Playing().Count);

		// A second at pitch 1.5 is over in 2/3 s; the objects go back to the pool, switched off
		Engine.Frames(30, 1.0f / 30.0f);
		Assert.Empty(Playing());
		foreach (Transform child in pool)
		{
			Assert.False(child.gameObject.activeSelf);
			Assert.Null(child.audio.clip);
		}
		Assert.Equal(12, ((AudioObject[])typeof(AudioManager).GetField("m_freeObjects", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(pool.GetComponent<AudioManager>())).Length);

		// Nothing to play
		Assert.False(player.PlayRandomClip(null));
		Assert.False(player.Play(null));
		Assert.False(player.PlayRandomClip(Bank(100, false, 1.0f)));
		Assert.False(player.PlayRandomClip(Bank(100, false, 1.0f, new string[] { null })));
		Assert.Empty(Playing());
	}

	[Theory]
	[InlineData(128, false, false)]
	[InlineData(64, false, true)]
	[InlineData(128, true, true)]
	[InlineData(200, true, false)]
	public void AFullPoolGivesWayToHigherPriorities(int _priority, bool _interrupt, bool _steals)
	{
		AudioPlayer player = MakePlayer(Vector3.zero);
		AudioBank engines = Bank(128, false, 10.0f, "engine");
		for (int i = 0; i < 12; ++i)
			Assert.True(player.PlayRandomClip(engines));

		Assert.Equal(_steals, player.PlayRandomClip(Bank(_priority, _interrupt, 1.0f, "horn")));

		List<AudioSource> playing = Playing();
		Assert.Equal(12, playing.Count);
		Assert.Equal(_steals ? 1 : 0, playing.FindAll(s => s.clip.name == "horn").Count);
	}

	[Fact]
	public void PlainClipsTakeAFreeObjectOrTheLowestPriorityOne()
	{
		AudioPlayer player = MakePlayer(Vector3.zero);
		AudioBank alarms = Bank(10, false, 10.0f, "alarm");
		for (int i = 0; i < 11; ++i)
			player.PlayRandomClip(alarms);
		player.PlayRandomClip(Bank(10, false, 0.5f, "chirp"));
		// Every sound is more important than a plain clip
		Assert.False(player.Play(Clip("beep", 1.0f)));

		// Once the chirp is over, an engine of the default priority takes its place, and gives way to the clip
		Engine.Frames(30, 1.0f / 30.0f);
		Assert.True(player.PlayRandomClip(Bank(128, false, 10.0f, "engine")));
		Assert.True(player.Play(Clip("beep", 1.0f)));
		AudioSource beep = Playing().Find(s => s.clip.name == "beep");
		Assert.Equal(new object[] { 128, 1.0f, 1.0f }, new object[] { beep.priority, beep.pitch, beep.volume });
		Assert.Null(Playing().Find(s => s.clip.name == "engine"));
	}

	[Fact]
	public void GuiClipsFollowTheSoundVolumeAndIgnoreTheListener()
	{
		Settings.SoundVolume = 0.5f;
		AudioPlayer player = MakePlayer(Vector3.zero);
		Assert.True(player.PlayRandomGUIClip(Bank(128, false, 1.0f, "click"), 0.8f, 1.0f));

		AudioSource source = Playing()[0];
		Assert.Equal(0.4f, source.volume, 5);
		Assert.True(source.ignoreListenerVolume);
		Assert.False(player.PlayRandomGUIClip(null));
	}

	[Fact]
	public void GuiControlsClickWithTheirBank()
	{
		AudioBank clicks = Bank(128, true, 1.0f, "click");
		UIButton button = new GameObject("Button").AddComponent<UIButton>();
		button.gameObject.AddComponent<PipeGUI_Audio>().m_audioBank = clicks;
		GameObject group = new GameObject("Group");
		UIRadioBtn radio = new GameObject("Radio").AddComponent<UIRadioBtn>();
		radio.transform.parent = group.transform;
		PipeGUI_Audio radioAudio = radio.gameObject.AddComponent<PipeGUI_Audio>();
		radioAudio.m_audioBank = clicks;
		radioAudio.enabled = false;
		PipeGUI_Audio.EnableAudioInChildren(group);
		Assert.True(radioAudio.enabled);
		Engine.Frame();

		button.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
		Assert.Single(Playing());
		Assert.True(Playing()[0].ignoreListenerVolume);

		// A radio button clicks when it is set, not when it is cleared
		radio.Value = true;
		Assert.Equal(2, Playing().Count);
		radio.Value = false;
		Assert.Equal(2, Playing().Count);
	}

	[Fact]
	public void PanelsPlayTheirBankAfterTheirDelayUnlessDismissedFirst()
	{
		GameObject panel = new GameObject("Panel");
		PipeGUI_Panel_Audio audio = panel.AddComponent<PipeGUI_Panel_Audio>();
		audio.m_audioBankBringIn = Bank(128, true, 5.0f, "whoosh");
		audio.m_delayBringIn = 0.5f;
		audio.m_audioBankDismiss = Bank(128, true, 5.0f, "swish");
		Engine.Frame();

		// What the panel's owner sends
		panel.SendMessage("BringIn");
		Engine.Frames(3, 0.1f);
		Assert.Empty(Playing());
		Engine.Frames(3, 0.1f);
		Assert.Equal("whoosh", Playing()[0].clip.name);

		panel.SendMessage("BringIn");
		Engine.Frame(0.1f);
		panel.SendMessage("Dismiss");
		Engine.Frames(8, 0.1f);
		List<string> names = Playing().ConvertAll(s => s.clip.name);
		names.Sort();
		Assert.Equal(new string[] { "swish", "whoosh" }, names.ToArray());
	}

	//=== music

	static MusicTrack Track(float _fanfare, params float[] _clips)
	{
		MusicTrack track = ScriptableObject.CreateInstance<MusicTrack>();
		track.m_clips = new AudioClip[_clips.Length];
		for (int i = 0; i < _clips.Length; ++i)
			track.m_clips[i] = Clip("clip" + i, _clips[i]);
		if (_fanfare > 0.0f)
			track.m_fanfare = Clip("fanfare", _fanfare);
		return track;
	}

	static Playlist MakePlaylist(params MusicTrack[] _tracks)
	{
		Playlist playlist = ScriptableObject.CreateInstance<Playlist>();
		playlist.m_tracks = _tracks;
		playlist.m_silenceBetweenTracks = 0.5f;
		return playlist;
	}

	// The music player as the boot scene has it, its volume scale set in the inspector
	static MusicPlayer MakeMusicPlayer()
	{
		GameObject go = new GameObject("Music");
		go.SetActive(false);
		go.AddComponent<MusicPlayer>().m_volumeScale = 0.8f;
		go.SetActive(true);
		return go.GetComponent<MusicPlayer>();
	}

	static AudioSource[] Sources(MusicPlayer _player) { return _player.GetComponents<AudioSource>(); }

	// The source playing now (its clip started), and what it plays
	static AudioSource Audible(MusicPlayer _player)
	{
		foreach (AudioSource source in Sources(_player))
			if (source.isPlaying && source.time > 0.0f)
				return source;
		return null;
	}

	static void RunTo(float _time)
	{
		while (Time.time < _time - 1e-4f)
			Engine.Frame(Mathf.Min(0.1f, _time - Time.time));
	}

	// Silence at _silentAt (the track has ended), the next track's first clip playing at _nextAt
	static AudioSource NextTrackPlays(MusicPlayer _player, float _silentAt, float _nextAt)
	{
		RunTo(_silentAt);
		Assert.Null(Audible(_player));
		RunTo(_nextAt);
		Assert.Equal("clip0", Audible(_player).clip.name);
		return Audible(_player);
	}

	[Fact]
	public void MusicPlaysATracksClipsBackToBackThenTheNextTrack()
	{
		MusicPlayer player = MakeMusicPlayer();
		Assert.Same(player, MusicPlayer.Get());
		Playlist playlist = MakePlaylist(Track(0.0f, 2.0f, 1.0f, 1.0f));
		player.Play(playlist);

		// The first clip plays, the second waits on the other source for exactly the rest of the first
		AudioSource[] sources = Sources(player);
		Assert.Equal(new string[] { "clip0", "clip1" }, new string[] { sources[0].clip.name, sources[1].clip.name });
		Assert.True(sources[1].isPlaying);
		Assert.Equal(0.8f, sources[0].volume, 5);
		Assert.False(sources[0].loop);
		RunTo(1.9f);
		Assert.Equal("clip0", Audible(player).clip.name);
		RunTo(2.1f);
		Assert.Equal("clip1", Audible(player).clip.name);
		Assert.Equal(0.1f, Audible(player).time, 3);
		RunTo(3.05f);
		Assert.Equal("clip2", Audible(player).clip.name);
		Assert.Equal(0.05f, Audible(player).time, 3);

		// 4 s of track, half a second of silence, then the next track (the same one, alone in its list)
		Assert.InRange(NextTrackPlays(player, 4.4f, 4.7f).time, 0.09f, 0.21f);
	}

	[Fact]
	public void MusicVolumeFollowsTheSettingsAndASingleLoopingClipLoops()
	{
		MusicPlayer player = MakeMusicPlayer();
		MusicTrack track = Track(0.0f, 1.0f);
		track.m_loopLastClip = true;
		player.Play(MakePlaylist(track));
		Engine.Frame();
		Settings.MusicVolume = 0.5f;

		AudioSource source = Audible(player);
		Assert.Equal(0.4f, source.volume, 5);
		Assert.True(source.loop);
		RunTo(5.5f);
		Assert.Same(source, Audible(player));
	}

	[Fact]
	public void MusicCrossFadesToAnotherPlaylist()
	{
		MusicPlayer player = MakeMusicPlayer();
		player.Play(MakePlaylist(Track(0.0f, 20.0f)));
		RunTo(1.0f);
		Playlist race = MakePlaylist(Track(0.0f, 30.0f));
		player.TransitionToPlaylist(race, 1.0f);
		player.TryTransitionToPlaylist(MakePlaylist(), 1.0f);

		RunTo(1.5f);
		Assert.Equal(20.0f, Audible(player).clip.length);
		Assert.Equal(0.4f, Audible(player).volume, 1);
		RunTo(2.3f);
		Assert.Equal(30.0f, Audible(player).clip.length);
		Assert.Equal(0.8f, Audible(player).volume, 5);
		// Already playing that list: nothing changes
		player.TryTransitionToPlaylist(race, 1.0f);
		RunTo(3.5f);
		Assert.Equal(0.8f, Audible(player).volume, 5);
	}

	[Fact]
	public void MusicFadesOutAndDucks()
	{
		MusicPlayer player = MakeMusicPlayer();
		int fadedOut = 0;
		player.FadeOut(() => ++fadedOut);
		Assert.Equal(1, fadedOut);

		player.Play(MakePlaylist(Track(0.0f, 30.0f)));
		Engine.Frame(0.1f);
		player.DuckVolume(0.25f, 0.5f, 1.0f, 0.5f);
		RunTo(0.7f);
		Assert.Equal(0.2f, Audible(player).volume, 5);
		RunTo(1.5f);
		Assert.Equal(0.2f, Audible(player).volume, 5);
		RunTo(2.4f);
		Assert.Equal(0.8f, Audible(player).volume, 5);

		player.FadeOut(() => ++fadedOut, 1.0f);
		RunTo(3.0f);
		Assert.True(Audible(player).volume < 0.5f);
		Assert.Equal(1, fadedOut);
		RunTo(3.6f);
		Assert.Equal(2, fadedOut);
		Assert.All(Sources(player), s => Assert.False(s.isPlaying));
	}

	[Fact]
	public void FanfareInterruptsTheTrackThenTheNextTrackPlays()
	{
		MusicPlayer player = MakeMusicPlayer();
		Assert.False(player.PlayFanfare());
		player.Play(MakePlaylist(Track(3.0f, 30.0f)));
		RunTo(1.0f);

		Assert.True(player.PlayFanfare());
		RunTo(1.3f);
		Assert.Equal("fanfare", Audible(player).clip.name);
		Assert.Equal(0.8f, Audible(player).volume, 5);
		// 3 s of fanfare from 1.2 s, then 0.1 s: the next track
		NextTrackPlays(player, 4.2f, 4.5f);
	}

	[Fact]
	public void MusicResumesWhereItWasAfterTheAppWasPaused()
	{
		MusicPlayer player = MakeMusicPlayer();
		player.Play(MakePlaylist(Track(0.0f, 2.0f, 3.0f)));
		RunTo(2.5f);
		Assert.Equal("clip1", Audible(player).clip.name);

		player.SendMessage("OnApplicationPause", true);
		Assert.Null(Audible(player));
		RunTo(4.0f);
		player.SendMessage("OnApplicationPause", false);
		Engine.Frame(0.1f);
		Engine.Frame(0.1f);

		// On from half a second into the second clip, the last one: the track ends 2.5 s later
		AudioSource source = Audible(player);
		Assert.Equal("clip1", source.clip.name);
		Assert.Equal(0.6f, source.time, 2);
		NextTrackPlays(player, 6.75f, 7.3f);
	}

	[Fact]
	public void MusicIgnoresEmptyPlaylistsAndReportsEmptyTracks()
	{
		MusicPlayer player = MakeMusicPlayer();
		player.Play(null);
		player.Play(MakePlaylist());
		player.TransitionToPlaylist(MakePlaylist());
		Assert.Null(Audible(player));

		player.Play(MakePlaylist(Track(0.0f)));
		Engine.Frame();
		Assert.Null(Audible(player));
		Assert.Contains("Error: Music track has no clips", Engine.Logged);
	}

	[Theory]
	[InlineData(true, true)]
	[InlineData(true, false)]
	[InlineData(false, true)]
	public void BackgroundAudioHandsOverFromTheMenuMusic(bool _musicPlayer, bool _inRaceMusic)
	{
		Settings.InRaceMusic = _inRaceMusic;
		MusicPlayer player = _musicPlayer ? MakeMusicPlayer() : null;
		if (player != null)
			player.Play(MakePlaylist(Track(0.0f, 60.0f)));
		Engine.Frame();
		BackgroundAudio background = new GameObject("Ambience").AddComponent<BackgroundAudio>();
		background.m_audioClip = Clip("wind", 10.0f);
		background.m_volume = 0.3f;
		background.m_inGameMusic = MakePlaylist(Track(0.0f, 45.0f));
		RunTo(3.0f);

		// In-race music on: the race's playlist; off: the menu music fades out and the ambient loop plays
		if (player != null)
			Assert.Equal(_inRaceMusic ? 45.0f : 0.0f, Audible(player) == null ? 0.0f : Audible(player).clip.length);
		AudioSource ambience = background.GetComponent<AudioSource>();
		Assert.Equal(_inRaceMusic && _musicPlayer, ambience == null);
		if (ambience != null)
			Assert.Equal(new object[] { true, true, 0.3f, "wind" }, new object[] { ambience.isPlaying, ambience.loop, ambience.volume, ambience.clip.name });
	}
}
