/*
 * Runs the game scene as a single instance that steps through Setup, intro, Start, Normal and End
 * states, with every switch made through SetState. SetState first runs ExitState for the old
 * state, then the new state's entry work, then stores the new state. Update calls UpdateState,
 * which polls for the conditions that move play on: the tutorial closing in Start, or the gameOver
 * flag in Normal. The scene also reads its score from WorldScript, hands out tokens from a pool,
 * gathers active cubes from four pools, and picks shop sprites by colour.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameSceneScript : MonoBehaviour {

	public enum EState
	{
		Invalid = 0,
		Setup,
		IntroOnStart,
		Intro,
		Start,
		Normal,
		End,
	}

	public enum EShop
	{
		Normal = 0,
		Fruit,
		Animals,
		Flowers,
		Dice,
		Text,
		Noof
	}

	public static GameSceneScript instance {
		get;
		private set;
	}

	[HeaderAttribute("Emitter")]
	public float timeBetweenEasyAndHard = 60.0f;

	public CameraScript gameCamera;

	[HeaderAttribute("Audio")]
	public AudioClip[] cube;
	public AudioClip[] cubeFinish;
	public AudioClip bomb;
	public AudioClip bombPulse;
	public AudioClip balldozer;
	public AudioClip ballDozerExplode;
	public AudioClip match;
	public AudioClip levelComplete;
	public AudioClip colourFirst;
	public AudioClip colourCountdown;
	public AudioClip colourExplode;
	public AudioClip stripeExplode;
	public AudioClip fail;

	[HeaderAttribute("Pools")]
	public ObjectPoolScript cubePool;
	public ObjectPoolScript cubeDebrisPool;
	public ObjectPoolScript stripePool;
	public ObjectPoolScript bulldozerPool;
	public ObjectPoolScript bombPool;
	public ObjectPoolScript explosionPool;
	public ObjectPoolScript tokenPool;
	public Sprite tutorialSprite;


    [HeaderAttribute("General")]
	public Texture[] grassTexturesForWorld;
	public Texture[] mudTexturesForWorld;
	public Texture[] paintTextures;
	public GameObject snowSkidEffect;
	public Material cellSurfaceMaterial;
	public Material cellDecalMaterial;

	public WorldScript worldScript;

	[HeaderAttribute("Shop")]
	public Sprite[] fruitTextures;
	public Sprite[] animalTextures;
	public Sprite[] flowerTextures;
	public Sprite[] diceTextures;
	public Sprite[] textTextures;

	private EState state;

	private int score;
	private float time;
	private List< GameObject > allActiveCubes;
	private bool gameOver;
	private EShop currentShop;
	private bool firstPlay = true;

	/// <summary>
	/// Keeps only the first instance; any later copy destroys its own GameObject and returns before
	/// taking the static slot.
	/// </summary>
	void Awake()
	{
		if( GameSceneScript.instance != null )
		{
			Object.Destroy( this.gameObject );
			return;
		}
		else
		{
			GameSceneScript.instance = this;
		}
	}

	// Use this for initialization
	void Start()
	{
		this.SetState( GameSceneScript.EState.Setup );
	}

	/// <summary>
	/// Gives Vector3.zero when the ray does not hit the plane, so a miss cannot be told apart from
	/// a real hit at the origin.
	/// </summary>
	Vector3 GetPointOnPlaneFromRay( Plane plane, Ray ray )
	{
		float distToPoint;
		Vector3 pointOnPlane = Vector3.zero;
		if( plane.Raycast( ray, out distToPoint ) )
		{
			pointOnPlane = ray.GetPoint( distToPoint );
		}

		return pointOnPlane;
	}

	// Update is called once per frame
	void Update()
	{
		this.UpdateState();
	}

	public void SetState( EState newState )
	{
		this.ExitState( newState );

		switch( newState )
		{
			case EState.Setup:
			{
				// Capacity is the sum of the four pool sizes that GetAllActiveCubesInPoolsList
				// merges, so filling the list need not grow it.
				this.allActiveCubes = new List< GameObject >( this.cubePool.size + this.stripePool.size + this.bulldozerPool.size + this.bombPool.size );
				// Loads ConfigScene only when no config singleton exists yet.
				if( ConfigCommonScript.instance == null )
				{
					SceneManager.LoadSceneAsync( "ConfigScene" );
				}

				this.Reset();
			}
				break;
			case EState.IntroOnStart: case EState.Intro:
			{
				this.Reset();
			}
				break;
			case EState.Start:
			{
				this.score = 0;

				// firstPlay is cleared here, so the tutorial shows at most once for the life of
				// this object, and only when a sprite is assigned.
				if( this.firstPlay && this.tutorialSprite != null )
				{
					this.firstPlay = false;
					GameControllerScript.instance.DisplayTutorial( this.tutorialSprite );
				}
			}
				break;
			case EState.Normal:
			{
				this.worldScript.SetState( WorldScript.EState.Normal );
			}
				break;
			case EState.End:
			{
				// Slows the game for the End state. ExitState puts the time scale back to 1 when
				// End is left.
				GameControllerScript.instance.SetTimeScale( 0.1f );
			}
				break;
		}

		this.state = newState;
	}

	private void UpdateState()
	{
		switch( this.state )
		{
			case EState.Setup:
			{
				
			}
				break;
			case EState.IntroOnStart: case EState.Intro:
			{
				
			}
				break;
			case EState.Start:
			{
				// Stays in Start until the tutorial is closed, or moves on the next frame if none
				// was shown.
				if( !GameControllerScript.instance.IsTutorialDisplayed() )
				{
					this.SetState( GameSceneScript.EState.Normal );
				}
			}
				break;
			case EState.Normal:
			{
				this.time += Time.deltaTime;
				this.HandleInput();

				// The score is copied from the world each frame, so Score() lags by at most one
				// frame.
				this.score = WorldScript.instance.totalScore;

				// gameOver is set from outside by GameFinished and cleared by Reset.
				if( this.gameOver )
				{
					this.SetState( GameSceneScript.EState.End );
				}
				break;
			}
			case EState.End:
			{

			}
				break;
		}
	}

	/// <summary>
	/// Runs against the state being left, before SetState stores the new one.
	/// </summary>
	private void ExitState( EState nextState )
	{
		switch( this.state )
		{
			case EState.IntroOnStart:
			{

			}
			break;
			case EState.Normal:
			{
				
			}
				break;
			case EState.End:
			{
				GameControllerScript.instance.SetTimeScale( 1.0f );
			}
				break;
		}
	}

	public void GenerateToken( Vector3 position, string text )
	{
		// The pool can be empty, and then no token is shown. AwardTokens below is still called, so
		// the award does not depend on the visual.
		GameObject tokenOb = this.tokenPool.GetFreeObject( false );

		if( tokenOb != null )
		{
			DebrisScript debris = tokenOb.GetComponent< DebrisScript >();
			debris.Reset();
			debris.transform.position = position;

			// An upward impulse of 7 applied at the token's own origin, so it pops straight up
			// without spin.
			Vector3 force = Vector3.up * 7.0f;
			Vector3 forceLocalPosition = Vector3.zero;
			debris.GetComponent< Rigidbody >().AddForceAtPosition( force, debris.transform.TransformPoint( forceLocalPosition ), ForceMode.Impulse );

			debris.SetPool( this.tokenPool );
		}

		GameControllerScript.instance.AwardTokens( 1, text );
	}

	private void HandleInput()
	{

	}
		
	/// <summary>
	/// Returns the same reused list on each call. The next call clears and refills it, so callers
	/// should not keep it.
	/// </summary>
	public List< GameObject > GetAllActiveCubesInPoolsList()
	{
		this.allActiveCubes.Clear();
		this.allActiveCubes.AddRange( this.cubePool.GetAllActiveObjectsList() );
		this.allActiveCubes.AddRange( this.stripePool.GetAllActiveObjectsList() );
		this.allActiveCubes.AddRange( this.bulldozerPool.GetAllActiveObjectsList() );
		this.allActiveCubes.AddRange( this.bombPool.GetAllActiveObjectsList() );

		return this.allActiveCubes;
	}

	public GameSceneScript.EState GetState()
	{
		return state;
	}

	private void Reset()
	{
		this.time = 0.0f;
		this.gameOver = false;
		WorldScript.instance.Reset();
	}

	public void GameFinished()
	{
		gameOver = true;
	}

	public int Score()
	{
		return score;
	}

	public float GetGameTime()
	{
		return time;
	}

	/// <summary>
	/// Unknown IDs fall back to the Normal shop, the same as the first item.
	/// </summary>
	public void ShopItemActive( string itemID )
	{
		if( itemID.CompareTo( "shopitem1" ) == 0 )
		{
			this.currentShop = GameSceneScript.EShop.Normal;
		}
		else if( itemID.CompareTo( "shopitem2" ) == 0 )
		{
			this.currentShop = GameSceneScript.EShop.Fruit;
		}
		else if( itemID.CompareTo( "shopitem3" ) == 0 )
		{
			this.currentShop = GameSceneScript.EShop.Animals;
		}
		else if( itemID.CompareTo( "shopitem4" ) == 0 )
		{
			this.currentShop = GameSceneScript.EShop.Flowers;
		}
		else if( itemID.CompareTo( "shopitem5" ) == 0 )
		{
			this.currentShop = GameSceneScript.EShop.Dice;
		}
		else if( itemID.CompareTo( "shopitem6" ) == 0 )
		{
			this.currentShop = GameSceneScript.EShop.Text;
		}
		else
		{
			this.currentShop = GameSceneScript.EShop.Normal;
		}
	}

	/// <summary>
	/// Uses the colour's integer value as an index, so each sprite array needs an entry for every
	/// colour value in use. The Normal shop gives null, meaning no sprite.
	/// </summary>
	public Sprite GetTextureForColour( EColour colour )
	{
		switch( this.currentShop )
		{
			case GameSceneScript.EShop.Normal:
			{
				return null;
			}
			case GameSceneScript.EShop.Fruit:
			{
				return this.fruitTextures[ (int)colour ];
			}
			case GameSceneScript.EShop.Animals:
			{
				return this.animalTextures[ (int)colour ];
			}
			case GameSceneScript.EShop.Flowers:
			{
				return this.flowerTextures[ (int)colour ];
			}
			case GameSceneScript.EShop.Dice:
			{
				return this.diceTextures[ (int)colour ];
			}
			case GameSceneScript.EShop.Text:
			{
				return this.textTextures[ (int)colour ];
			}
		}

		return null;
	}

	public bool IsGameOver()
	{
		return this.state == GameSceneScript.EState.End;
	}

	/// <summary>
	/// Rises linearly from 0 to 1 over timeBetweenEasyAndHard seconds of Normal play. For example,
	/// 30 s with the default 60 gives 0.5, and anything past 60 s stays at 1.
	/// </summary>
	public float Difficulty()
	{
		return Mathf.Clamp( this.time / this.timeBetweenEasyAndHard, 0.0f, 1.0f );
	}
}
