/// <summary>
/// Holds three lists of save items, one per save type. IDs stay unique within each list because
/// AddSavegameItem updates an existing ID instead of appending a second one.
/// </summary>
public class NorvitiaSaveManager
{
	public const char ENCRYPT_KEY = 'w';
	public const string SAVE_KEY = "save";

	public NorvitiaSave save;
	
	// Save Items
	public System.Collections.Generic.List<SavegameItem> ListSaveItems = new System.Collections.Generic.List<SavegameItem>();	
	public System.Collections.Generic.List<SavegameItem> ListCloudSaveItems = new System.Collections.Generic.List<SavegameItem>();	
	public System.Collections.Generic.List<SavegameItem> ListNorvitiaAccountsSaveItems = new System.Collections.Generic.List<SavegameItem>();	


	public NorvitiaSaveManager()
	{
		this.save = new NorvitiaSave();
	}


	/// <summary>
	/// Writes the main container, then the daily data, then the local item list. saveCloud only
	/// controls the upload to the account server; the local PlayerPrefs write always happens.
	/// </summary>
	public void Save( bool saveCloud = true )
	{
		// Do the normal save data container
		if( Globals.savegame != null )
		{
			Globals.savegame._Save();
		}

		// Do the daily stuff
		if( Globals.dailyManager != null )
		{
			Globals.dailyManager.Save( "s" );
		}

		// Do the Save stuff
		this.SaveItems( saveCloud );
	}

	/// <summary>
	/// Item lists are filled before the other containers load from the same save type. Unlike Save,
	/// this needs Globals.dailyManager to be set.
	/// </summary>
	public void Load( NorvitiaSave.SaveType saveType )
	{
		this.LoadItems( saveType );

		// Do the normal save data container
		Globals.savegame._Load( saveType );
		OnlineOptions._Load();

		// Do the daily stuff
		Globals.dailyManager.Load( "s", saveType );

		// Do the goals stuff
		if( Globals.goalBehavior != null )
		{
			Globals.goalBehavior.Load( "s.goals.", saveType );
		}
	}

	/// <summary>
	/// Each save type reads its own PlayerPrefs key: "c.save" for Cloud, "k.save" for
	/// NorvitiaAccounts and "save" for Local. Lists are not cleared first, so loading merges:
	/// matching IDs take the stored value and items missing from the data are kept.
	/// </summary>
	public void LoadItems( NorvitiaSave.SaveType saveType )
	{
		// Get the string data
		string dataString		= string.Empty;
		switch( saveType )
		{
			case NorvitiaSave.SaveType.Cloud				: dataString = UnityEngine.PlayerPrefs.GetString( "c." + NorvitiaSaveManager.SAVE_KEY, string.Empty );		break;
			case NorvitiaSave.SaveType.NorvitiaAccounts	: dataString = UnityEngine.PlayerPrefs.GetString( "k." + NorvitiaSaveManager.SAVE_KEY, string.Empty );		break;
			case NorvitiaSave.SaveType.Local				: dataString = UnityEngine.PlayerPrefs.GetString( NorvitiaSaveManager.SAVE_KEY, string.Empty );			break;
		}
		
		// Decrypt the string		
		dataString				= Norvitia.kEncryption.Decrypt( dataString, NorvitiaSaveManager.ENCRYPT_KEY );
		
		// Decode the string
		this.ParseJson( dataString, saveType );
	}

	/// <summary>
	/// Only ListSaveItems is written, and only under the Local key. The same encrypted string goes
	/// to the account server, so the local and server copies match exactly.
	/// </summary>
	public void SaveItems( bool saveCloud )
	{
		// Serialise object to string
		string theString		= Prime31.Json.encode( this.ListSaveItems );
	
		// Encrypt String
		string encString		= Norvitia.kEncryption.Encrypt( theString, NorvitiaSaveManager.ENCRYPT_KEY );
		
		// Save string to PlayerPrefs
		UnityEngine.PlayerPrefs.SetString( NorvitiaSaveManager.SAVE_KEY, encString );
	
		// Save for Norvitia Accounts
		if( saveCloud && Globals.norvitiaAccountsBehavior != null )
		{
			Globals.norvitiaAccountsBehavior.ServerSetSave( encString );
		}
	}

	/// <summary>
	/// Uses the same encoding as SaveItems but neither writes PlayerPrefs nor uploads.
	/// </summary>
	public string GetSaveAsString()
	{
		// Serialise object to string
		string theString		= Prime31.Json.encode( this.ListSaveItems );
	
		// Encrypt String
		string encString		= Norvitia.kEncryption.Encrypt( theString, NorvitiaSaveManager.ENCRYPT_KEY  );

		return encString;
	}

	/// <summary>
	/// Expects a JSON array of objects with "ID" and "Value". Empty input, or top-level JSON that
	/// is not an array, leaves the lists unchanged. An entry without "ID" gets an empty ID, and one
	/// without "Value" stores null.
	/// </summary>
	public void ParseJson( string theString, NorvitiaSave.SaveType saveType )
	{
		// If its a bad string, leave out
		if( string.IsNullOrEmpty( theString ) == true )
		{
			return;
		}

		// Decode the string into the server save object
		object theJson = Prime31.Json.decode( theString );
		System.Collections.Generic.List<object> theList = theJson as System.Collections.Generic.List<object>;
		if( theList != null )
		{
			for( int i=0; i<theList.Count; i++ )
			{
				System.Collections.Generic.Dictionary<string, object> newDict		= theList[i] as System.Collections.Generic.Dictionary<string, object>;
				
				// Get new items
				string newID		= string.Empty;	
				object newValue		= null;
				foreach( System.Collections.Generic.KeyValuePair<string, object> entry in newDict )
				{
					if( entry.Key == "ID" )
						newID			= entry.Value as string;
					if( entry.Key == "Value" )
						newValue		= entry.Value;
				}
				
				// If the data repeats an ID, the later entry's value wins.
				this.AddSavegameItem( new SavegameItem( newID, newValue ), saveType );
   			}
		}
	}

	public void AddSavegameItem( SavegameItem newItem, NorvitiaSave.SaveType saveType )
	{
		if( newItem == null )
			return;

		// if theres an instance of this item already, update the value instead
		SavegameItem theExistingItem			= this.GetSavegameItem( newItem.ID, saveType );
		if( theExistingItem != null )
		{
			theExistingItem.Value		= newItem.Value;
			return;
		}
		
		switch( saveType )
		{
			case NorvitiaSave.SaveType.Cloud				: this.ListCloudSaveItems.Add( newItem );		break;			
			case NorvitiaSave.SaveType.NorvitiaAccounts	: this.ListNorvitiaAccountsSaveItems.Add( newItem );		break;			
			case NorvitiaSave.SaveType.Local				: this.ListSaveItems.Add( newItem );			break;
		}
	}

	public SavegameItem GetSavegameItem( string key, NorvitiaSave.SaveType saveType )
	{
		System.Collections.Generic.List<SavegameItem> theList = null;
		switch( saveType )
		{
			case NorvitiaSave.SaveType.Cloud				: theList = this.ListCloudSaveItems;					break;
			case NorvitiaSave.SaveType.NorvitiaAccounts	: theList = this.ListNorvitiaAccountsSaveItems;		break;
			case NorvitiaSave.SaveType.Local				: theList = this.ListSaveItems;							break;
		}

		for( int i=0; i<theList.Count; i++ )
		{
			SavegameItem item				= theList[i];
			if( item.ID == key )
				return item;
		}

		return null;
	}

	/// <summary>
	/// checkiCloud takes precedence over checkNorvitiaAccounts, and both false means the Local
	/// list. Removes only the first match, and the break stops the loop right after the list
	/// changes.
	/// </summary>
	public void DeleteSavegameItem( string key, bool checkiCloud, bool checkNorvitiaAccounts )
	{
		System.Collections.Generic.List<SavegameItem> theList = null;
		if( checkiCloud == true )
			theList	= this.ListCloudSaveItems;
		else if( checkNorvitiaAccounts == true )
			theList	= this.ListNorvitiaAccountsSaveItems;
		else
			theList	= this.ListSaveItems;

		for( int i=0; i<theList.Count; i++ )
		{
			SavegameItem item				= theList[i];
			if( item.ID == key )
			{
				theList.Remove( item );
				break;
			}
		}
	}

	public void ClearSavegameItems()
	{
		this.ListCloudSaveItems.Clear();
		this.ListSaveItems.Clear();
		this.ListNorvitiaAccountsSaveItems.Clear();
	}

}
