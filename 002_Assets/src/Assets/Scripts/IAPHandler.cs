/*
 * Applies store entitlements to the game: each handler grants or takes back one feature, either
 * through the GameManager on the object tagged "RaceControl" or directly through GlobalSave and
 * SaveManager. Start copies the product list from the InAppPurchaseManager singleton, and
 * FindProduct later searches that list. For access-all-areas, the GameManager gets the first
 * chance to handle the change, and the campaign saves are changed only when it reports that it did
 * not. The Log methods send purchase, restore and revoke events to Analytics, each tagged with the
 * fixed StoreName.
 */
using UnityEngine;


public class IAPHandler : MonoBehaviour
{
	InAppPurchaseManager m_iapManager;
	ProductInfo[] m_products;

	public RaceCampaign[] m_singlePlayerCampaigns;


	void Start()
	{
		// The product list is copied only when the manager exists; otherwise m_products stays
		// null.
		m_iapManager = InAppPurchaseManager.Get;

		if ( m_iapManager != null )
		{
			m_products = m_iapManager.m_products;
		}
	}


	void OnDestroy()
	{
	}


	/// <summary>
	/// Linear scan that returns the first product whose ID equals _id, or null when none matches.
	/// </summary>
	ProductInfo FindProduct( string _id )
	{
		foreach( ProductInfo product in m_products )
		{
			if ( product.ID == _id )
			{
				return product;
			}
		}
		return null;
	}


	void AccessAllAreas( int _quanitity )
	{
		Debug.Log("AccessAllAreas called");
		
		// handled stays false when no object has the tag, when that object has no GameManager, or
		// when OnAccessAllAreas returns false.
		bool handled = false;
		GameObject gameManager = GameObject.FindGameObjectWithTag("RaceControl");
		
		if ( gameManager != null )
		{
			GameManager gm = gameManager.GetComponent<GameManager>();
			if ( gm != null )
			{
				handled = gm.OnAccessAllAreas();
			}
		}
		
		// if not a full version (iOS paid full version is separate)
		if ( ! handled )
		{
			SaveManager save = SaveManager.Find();
			if ( save != null )
			{
				RaceCampaignSave[] saves = save.Saves;
				// Fallback path: every campaign save gets its locks disabled, and UpdateSaveData
				// is called on each one after its flag changes.
				foreach ( RaceCampaignSave campaign in saves )
				{
					campaign.LocksDisabled = true;
					campaign.UpdateSaveData();
				}
			}
		}
	}


	void RevokeAccessAllAreas()
	{
		Debug.Log("RevokeAccessAllAreas called");
		
		bool handled = false;
		GameObject gameManager = GameObject.FindGameObjectWithTag("RaceControl");
		
		if ( gameManager != null )
		{
			GameManager gm = gameManager.GetComponent<GameManager>();
			if ( gm != null )
			{
				handled = gm.OnRevokeAccessAllAreas();
			}
		}
		
		// if not a full version (iOS paid full version is separate)
		if ( ! handled )
		{
			SaveManager save = SaveManager.Find();
			if ( save != null )
			{
				RaceCampaignSave[] saves = save.Saves;
				foreach ( RaceCampaignSave campaign in saves )
				{
					// Mirror of the grant path: locks are turned back on for every campaign save.
					campaign.LocksDisabled = false;
					campaign.UpdateSaveData();
				}
			}
		}
	}


	void UnlockFullVersion( int _quantity )
	{
		// This guard means the unlock and the GameManager notification happen at most once while
		// the full-version flag stays set.
		if ( ! GlobalSave.IsFullVersion() )
		{
			GlobalSave.UnlockFullVersion();
			
			GameObject gameManager = GameObject.FindGameObjectWithTag("RaceControl");
			if ( gameManager != null )
			{
				GameManager gm = gameManager.GetComponent<GameManager>();
				if ( gm != null )
				{
					gm.OnUnlockFullVersion();
				}
			}
		}
	}

	void RevokeUnlockFullVersion()
	{

	}


	void UnlockVehicle(int _quantity, int _styleIndex)
	{
		Debug.Log("UnlockVehicle " + _styleIndex);
		GlobalSave.UnlockVehicleStyle(_styleIndex);
	}

	void RevokeVehicle(int _styleIndex)
	{
		Debug.Log("RevokeVehicle " + _styleIndex);
		GlobalSave.RevokeVehicleStyle(_styleIndex);
	}


	/// <summary>
	/// Each wrapper fixes one vehicle style index, from 4 to 7, so callers can use the shared
	/// unlock and revoke path without passing a style.
	/// </summary>
	void UnlockVehicleE(int _quantity)	{ UnlockVehicle(_quantity, 4); }
	void RevokeVehicleE()				{ RevokeVehicle(4); }
	void UnlockVehicleF(int _quantity)	{ UnlockVehicle(_quantity, 5); }
	void RevokeVehicleF()				{ RevokeVehicle(5); }
	void UnlockVehicleG(int _quantity)	{ UnlockVehicle(_quantity, 6); }
	void RevokeVehicleG()				{ RevokeVehicle(6); }
	void UnlockVehicleH(int _quantity)	{ UnlockVehicle(_quantity, 7); }
	void RevokeVehicleH()				{ RevokeVehicle(7); }
	
	
	void UnlockPickupsStrategyGuide( int _quantity )
	{
		GlobalSave.UnlockPickupsStrategyGuide();
	}

	
	void UnlockTimeTrialStrategyGuide( int _quantity )
	{
		GlobalSave.UnlockTimeTrialStrategyGuide();
	}


	string StoreName
	{
		get
		{
			return "Google Play";
		}
	}


	void LogPurchase( string _id )
	{
		// Event name followed by two key/value pairs: the product ID and the store name.
		Analytics.LogEvent("IAPPurchase", "ID", _id, "Store", StoreName);
	}
	
	void LogRestore( string _id )
	{
		Analytics.LogEvent("IAPRestore", "ID", _id, "Store", StoreName);
	}
	
	void LogRevoke( string _id )
	{
		Analytics.LogEvent("IAPRevoke", "ID", _id, "Store", StoreName);
	}
}
