/*
 * Builds the credits screen text once in Start and returns to the options screen when back is
 * selected. The text is joined line by line from localized headings fetched through Language.Get,
 * the trimmed app version and fixed name strings, then assigned to the SpriteText in one write.
 */
using UnityEngine;

public class PipeGUI_CreditsScreen : MonoBehaviour
{
	public SpriteText				m_creditsText;
	
	private GameManager				m_gameManager;
	
	//
	// MonoBehaviour functions
	//	
	
	void Start()
	{	
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
        if(raceControl != null) 
        {
        	m_gameManager = raceControl.GetComponent<GameManager>();
        }
        
        // version/copyright
        string creditsText = string.Empty;
        // Headings come from Language.Get keys, so translation changes the labels while the fixed
        // names stay as written.
        creditsText += Language.Get("ID_GameTitle") + " " + AppSettings.VersionTrimmed + "\n";
		creditsText += Language.Get("ID_CreditsCopyright") + "\n\n";
        
        // dev
        creditsText += Language.Get("ID_CreditsDeveloped") + ":\n";
		
		creditsText += "Alan Porter, Brian Porter, Carl Reed,\n";
		creditsText += "David Stone, Evan Wright\n\n";
		
		creditsText += Language.Get("ID_CreditsSoundDesign") + ": Fiona Grant\n";
		creditsText += Language.Get("ID_CreditsGameMusic");
		creditsText += ": " + Language.Get("ID_CreditsCopyrightSymbol") + "2012 Gareth Lowe (www.composer.example)\n";
		creditsText += Language.Get("ID_CreditsThemeMusic") + ": Harry Jones\n\n";
		
		// special thanks
		creditsText += Language.Get("ID_CreditsSpecialThanks") + ": Sample Voice Studio, Ivy Carter, Jack Fenwick, Karen Holt, Liam Ives, Mona Jarvis, Nora Kemp, Oliver Lane, Paula Marsh, Quinn Noble, Rachel Oakes, Simon Pike, Tara Quill, Umar Rowe, Vera Sutton, Wade Thorne, Xena Underwood, Yusuf Vance, Zoe Walsh, Aaron Yates";
		
		m_creditsText.Text = creditsText;
	}
	
	//
	// Event functions
	//
	
	private void OnBackSelected()
	{
		if (m_gameManager != null)
		{
			m_gameManager.OnOptionsSelected();
			// Clearing the reference after the first call makes any later back press do nothing,
			// so OnOptionsSelected runs at most once.
			m_gameManager = null;
		}
	}
}
