/*
 * Runs the save, load and delete slot menu. The mode set by the Show methods is read on each
 * ControllerUpdate while the menu is active, and the slot list is rebuilt from DataBase as
 * hashtables for the scroll list. A slot press is routed by that same mode to a Popup confirmation
 * or a direct save. LoadGame keeps this object alive while "WorldMap" loads, passes the chosen ID
 * to the HCManager found there, and then destroys itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HCDataFile : HUDController
{
	public enum DataFileMode
	{
		DELETE,
		LOAD,
		SAVE
	}

	public ScrollList DataFile_Scroll;
	public GameObject DataFile_List;

	/// <summary>
	/// Each entry holds TextureName, AtlasType, Strings (name, date, level, mode label) and
	/// ButtonID, which is the slot index that later arrives as the button's m_ID.
	/// </summary>
	public List<Hashtable> m_dataFileHashtable = new List<Hashtable>();
	public DataFileMode m_currentDataFileMode = DataFileMode.SAVE;
	static private HCDataFile s_HCDataFile;

	override public void Start()
	{
		base.Start();
	}

	override public void SetButtonAction( ButtonMesh button )
	{
		base.SetButtonAction( button );
		// Only acts when the pressed button is one of this controller's tracked buttons.
		foreach( ButtonMesh a_button in m_buttonMeshList )
		{
			if( button == a_button )
			{
				switch ( button.name )
				{
				case "DataFileSlot_Button":
					ModifyDataFile( button );
					break;
				}
				break;
			}
		}
	}
	
	public override void ControllerUpdate()
	{
		// The list is rebuilt on every update while active, not just when the mode changes.
		if ( m_active )
		{
			switch( m_currentDataFileMode )
			{
			case DataFileMode.DELETE:
				LoadDataFile( LangText.GetText("LA_DELETE") );
				break;
			case DataFileMode.LOAD:
				LoadDataFile( LangText.GetText("LOAD") );
				break;
				case DataFileMode.SAVE:
				LoadDataFile( LangText.GetText("SAVE") );
				break;
			}

		}
	}
	/************************************************
	 * 
	 * GLOBAL ACCESSORS
	 * 
	*************************************************/
	static public HCDataFile GetDataFile()
	{
		if (s_HCDataFile == null)
		{
			// Takes the first HCDataFile found in the scene and caches it for later calls.
			s_HCDataFile = FindSceneObjectsOfType(typeof(HCDataFile))[0] as HCDataFile;
		}
		return s_HCDataFile;
	}

	public void ShowDeleteDataFile()
	{
		m_currentDataFileMode = DataFileMode.DELETE;
	}
	
	public void ShowLoadDataFile()
	{
		m_currentDataFileMode = DataFileMode.LOAD;
	}

	public void ShowSaveDataFile()
	{
		m_currentDataFileMode = DataFileMode.SAVE;
	}

	public void LaunchLoadFile( int ID )
	{
		// Stops earlier coroutines on this object so only one LoadGame runs at a time.
		StopAllCoroutines();
		StartCoroutine( LoadGame( ID ) );
	}

	/************************************************
	 * 
	 * ACCESSORS
	 * 
	*************************************************/
	void LoadDataFile( string stringMode )
	{
		m_dataFileHashtable.Clear();
		int gameCount = DataBase.CountGames();
		for( int i = 0; i < gameCount; ++i )
		{
			// Each stored game is read before the next loop indexes DataBase.m_name, m_date and
			// m_level by i.
			DataBase.ReadGame( DataBase.GetGamesID()[i] );
		}

		for ( int i = 0; i < gameCount; ++i )
		{
			// Index 0 is the autosave, listed only in LOAD mode. With 3 games in SAVE mode, rows 1
			// and 2 appear, plus an empty slot with ButtonID 3.
			if ( i != 0 || ( m_currentDataFileMode != DataFileMode.SAVE && m_currentDataFileMode != DataFileMode.DELETE ) )
			{
				string textureName = "Box_Double";
				string[] text = new string[ 4 ]{ (i == 0)? LangText.GetText( "LA_AUTOSAVE" ):DataBase.m_name[i], DataBase.m_date[i], LangText.GetText("LA_LVL")+" "+DataBase.m_level[i], stringMode };
				Hashtable hashTable = new Hashtable();
				hashTable.Add( "TextureName", textureName );
				hashTable.Add( "AtlasType", AtlasResources.AtlasType.Generic );
				hashTable.Add( "Strings", text );
				hashTable.Add( "ButtonID", i );
				m_dataFileHashtable.Add( hashTable );
			}
			
		}

		// An empty slot is offered only while there are fewer than 10 games. Its ButtonID is
		// gameCount, the next free index.
		if ( m_currentDataFileMode == DataFileMode.SAVE  && gameCount < 10 )
		{
			string textureName = "Box_Double";
			string[] text = new string[ 4 ]{ LangText.GetText( "EMPTY" ), string.Empty,string.Empty, stringMode };
			Hashtable hashTable = new Hashtable();
			hashTable.Add( "TextureName", textureName );
			hashTable.Add( "AtlasType", AtlasResources.AtlasType.Generic );
			hashTable.Add( "Strings", text );
			hashTable.Add( "ButtonID", gameCount );
			m_dataFileHashtable.Add( hashTable );
		}
		DataFile_Scroll.SetUp( m_dataFileHashtable );
		UpdateLists( this.transform );
	}

	void ModifyDataFile( ButtonMesh button )
	{
		switch( m_currentDataFileMode )
		{
		case DataFileMode.DELETE:
			DeleteFile( button.m_ID );
			break;
		case DataFileMode.LOAD:
			LoadFile( button.m_ID );
			break;
		case DataFileMode.SAVE:
			SaveFile( button.m_ID );
			break;
		}
	}

	void DeleteFile( int ID )
	{
		StartCoroutine( Popup.Alert( Popup.AlertType.Delete, LangText.GetText( "MSG_AREYOUSURE" ), ID ) );
	}
	
	void LoadFile( int ID )
	{
		StartCoroutine( Popup.Alert( Popup.AlertType.LoadGame, LangText.GetText( "MSG_LOAD_GAME" ), ID ) );
	}

	void SaveFile( int ID )
	{
		// An existing ID needs overwrite confirmation. Otherwise the game saves directly, and the
		// count and list are refreshed before the success popup.
		if( DataBase.CheckID( ID ) )
		{
			StartCoroutine( Popup.Alert( Popup.AlertType.Overwrite, LangText.GetText( "MSG_OVERWRITE" ), ID ) );
		}
		else
		{
			if( DataBase.SaveGame( ID ) )
			{
				DataBase.CountGames();
				ControllerUpdate();
				StartCoroutine( Popup.Alert( Popup.AlertType.Simple, LangText.GetText( "MSG_SUCCESS" ), 0 ) );
			}
		}
	}

	IEnumerator LoadGame( int id)
	{
		AudioManager.StopAudioPlay();
		// Keeps this object through the level load so the coroutine can resume after the yield.
		DontDestroyOnLoad(this.gameObject);
		AsyncOperation async = Application.LoadLevelAsync("WorldMap");
		yield return async;
		HCManager manager = FindSceneObjectsOfType(typeof(HCManager))[0] as HCManager;
		// The load runs as a coroutine on the manager, so it continues after this object is
		// destroyed.
		manager.StartCoroutine( manager.LoadFactions( id, true ) );
		DestroyObject(this.gameObject);
	}
}
