using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The start program's boot (host/Boot.cs): the first scene, BlankScene, then TitleScreen, as the game's code drives them.
public class BootTests : GameTest
{
	static readonly string[] s_campaigns = { "SinglePlayer", "SinglePlayerBonus", "FreePlay", "TurnBased" };

	// Boots as the start program does, noting each level loaded and the race control's GameManager found by tag then.
	static bool RunBoot(List<string> _levels, List<GameManager> _raceControls)
	{
		Boot.Start();
		return Engine.RunUntil(delegate
		{
			string level = Application.loadedLevelName;
			if (level != "" && (_levels.Count == 0 || _levels[_levels.Count - 1] != level))
			{
				_levels.Add(level);
				_raceControls.Add(GameObject.FindGameObjectWithTag("RaceControl").GetComponent<GameManager>());
			}
			return Boot.IsTitleScreenUp();
		}, 200);
	}

	// A save file that is not one (a harmless mistake: the save code checks what it reads) is replaced by a fresh save.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void BootReachesTitleScreenWithSavesAndOneRaceControl(bool _junkSave)
	{
		string junkPath = Path.Combine(Application.persistentDataPath, "SinglePlayer.rcsv");
		byte[] junk = System.Text.Encoding.ASCII.GetBytes("not a save file");
		if (_junkSave)
			File.WriteAllBytes(junkPath, junk);

		List<string> levels = new List<string>();
		List<GameManager> raceControls = new List<GameManager>();
		Assert.True(RunBoot(levels, raceControls));

		Assert.Empty(Engine.Exceptions);
		Assert.Equal(new[] { "BlankScene", "TitleScreen" }, levels);
		GameManager gameManager = raceControls[0];
		Assert.NotNull(gameManager);
		Assert.Same(gameManager, raceControls[1]);
		Assert.Single(GameObject.FindGameObjectsWithTag("RaceControl"));
		Assert.NotNull(gameManager.SaveManager);
		foreach (string campaign in s_campaigns)
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, campaign + ".rcsv")), campaign);
		Assert.Equal(s_campaigns.Length, gameManager.SaveManager.Saves.Length);
		if (_junkSave)
		{
			Assert.Contains(Engine.Logged, l => l.StartsWith("Error: System.Security.Cryptography.CryptographicException"));
			Assert.NotEqual(junk, File.ReadAllBytes(junkPath));
		}
	}

	// GameManager.Awake refuses a second race control: the new one is destroyed, the first keeps its load screen.
	[Fact]
	public void SecondRaceControlIsDestroyed()
	{
		Assert.True(RunBoot(new List<string>(), new List<GameManager>()));
		GameObject first = GameObject.FindGameObjectWithTag("RaceControl");
		TitleScreenGUI gui = Object.FindObjectOfType(typeof(TitleScreenGUI)) as TitleScreenGUI;

		GameObject second = Object.Instantiate(gui.m_raceControlPrefab) as GameObject;
		Engine.Frame();

		Assert.True(second == null);
		Assert.Same(first, GameObject.FindGameObjectWithTag("RaceControl"));
		Assert.Contains("Error: There should only be one instance of RaceControl", Engine.Logged);
		Assert.NotNull(GameObject.Find("PersistentGUI"));
		Assert.Empty(Engine.Exceptions);
	}

	// The race control carries the play counter, the review prompt and the store. The store answers unpaid for every
	// product that IAPHandler handles; a second launch on the same data folder counts one more play.
	[Fact]
	public void RaceControlCountsPlaysAndItsStoreAnswersUnpaid()
	{
		string dataPath = Path.Combine(Path.GetTempPath(), "grappleracer-boot-" + System.Guid.NewGuid().ToString("N"));
		Engine.PersistentDataPath = dataPath;
		try
		{
			Assert.True(RunBoot(new List<string>(), new List<GameManager>()));
			GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
			Assert.NotNull(raceControl.GetComponent<GameObserver>());
			Assert.NotNull(raceControl.GetComponent<RateAppRacePrompt>());
			Assert.NotNull(raceControl.GetComponent<IAPHandler>());
			InAppPurchaseManager store = InAppPurchaseManager.Get;
			Assert.Same(raceControl.GetComponent<InAppPurchaseManager>(), store);
			Assert.NotEmpty(store.m_products);
			foreach (ProductInfo product in store.m_products)
			{
				Assert.NotNull(typeof(IAPHandler).GetMethod(product.m_handlerMethod, BindingFlags.Instance | BindingFlags.NonPublic));
				Assert.False(store.IsProductAvailable(product));
				Assert.False(store.IsPurchased(product));
				Assert.False(store.Purchase(product, null));
			}
			Assert.Equal(0, Settings.PlayedCount);

			Relaunch();
			Assert.True(RunBoot(new List<string>(), new List<GameManager>()));
			Assert.Equal(1, Settings.PlayedCount);
			Assert.Empty(Engine.Exceptions);
		}
		finally
		{
			Engine.Reset();
			Directory.Delete(dataPath, true);
		}
	}
}
