using UnityEngine;
using System.Collections.Generic;

//Component placed on a level, applies the theme and starts the players

//The ExecuteInEditMode attribute allows us to see in real-time changing things
[ExecuteInEditMode]
public class LevelManager : MonoBehaviour
{
	public static LevelManager instance { get; private set; }

	public ThemeDefinition Theme;							//The tileable theme to use
	List<PlayerScript> HumanPlayers = new List<PlayerScript>();
	public bool AllowInGameInputAtStart = false;
	public bool PlayThemeMusic = true;

	bool AppliedTheme = false;
	bool HoldPressed;
	float HoldPressTimer;
	float TurnPressTime = 0.125f;
	PlayerScript[] Players;

	public void Awake()
	{
		instance = this;

		//Ensure the input gets reset
		if ( GameMaster.instance )
		{
			GameMaster.instance.ResetInputOverride();
		}
	}

	public void Start()
	{
		if ( GameMaster.instance )
		{
			if ( AllowInGameInputAtStart )
			{
				GameMaster.instance.SetInGameMovement( true );
			}
			else
			{
				GameMaster.instance.SetInGameMovement( false );
			}
		}
	}

	public void StartPlayers()
	{
		//Start the entire level, we do it separately so we can delay it if we're doing a FTUE scene
		Players = gameObject.GetComponentsInChildren<PlayerScript>();

		foreach ( PlayerScript player in Players )
		{
			player.StartPlayer();

			if ( player.Type == PlayerScript.CharacterType.Player )
			{
				HumanPlayers.Add( player );
			}
		}
	}

	public void ProcessLevel()
	{
	}

	public void ApplyTheme()
	{
		if ( Theme != null )
		{
			Debug.Log( "Applying the theme to the level..." );
			Theme.ApplyThemeToShaders();
		}
		else
		{
			Debug.Log( "No theme assigned to the level manager" );
		}
	}
	
	public void PreLightmapping()
	{
	}
	
	public void FixLevel()
	{
	}

	void SetLightmapScale( MeshRenderer mesh, float value )
	{
	}
	
	

	//Should be called after the level has been loaded and lightmaps have been processed.
	public void PostLightmapping()
	{
		//Change which are static objects and which are dynamic at run-time
		LevelObject[] levelObjects = this.gameObject.GetComponentsInChildren<LevelObject>( true );
		foreach ( LevelObject obj in levelObjects )
		{
			obj.gameObject.isStatic = !obj.IsMovable;
		}

	}
	
	
	public void SnapAllBlocksToGrid()
	{
	}


	public void TurnPlayer()
	{
		//Multiple players
		if ( HumanPlayers.Count > 1 )
		{
			HumanPlayers[0].TurnPlayer( true );
		}
		else if ( HumanPlayers.Count > 0 )	//Single player
		{
			HumanPlayers[0].TurnPlayer( true );
		}
	}

	void Update()
	{
		if ( !AppliedTheme )
		{
			ApplyTheme();
			AppliedTheme = true;
		}
		
		if ( Theme )
		{
			Theme.UpdateTheme();
		}
	}
}
