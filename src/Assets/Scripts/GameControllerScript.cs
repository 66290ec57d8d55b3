using UnityEngine;
using System.Collections.Generic;

/*****************************************************************************
 * GameControllerScript
 * @brief Runs the game's states (title, in game, level end, shop...) and their panels
 *****************************************************************************/
public class GameControllerScript : MonoBehaviour
{
	public static GameControllerScript instance { get; private set; }	// Reference to the instance of the script

	public TitlescreenPanelScript titlePanel;
	public OptionsPanelScript optionsPanel;
	public GlobalPanelScript globalPanelScript;
	public UI2DSprite tutorial;											// Tutorial shown over the game, a tap hides it

	public EGameState state { get; private set; }
	Stack<EGameState> pushedStates = new Stack<EGameState>();			// States to return to with PopState
	bool tutorialJustShown = false;										// So the tap that started the game doesn't hide it
	bool startupAdShown = false;										// The Dramemex startup ad shows once per run
	int gamesPlayed = 0;

	void Awake()
	{
		// Only allow one instance of this GameObject
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;
	}

	void Start()
	{
		tutorial.gameObject.SetActive(false);

		SetState(EGameState.Loading);
		SaveDataScript.instance.LoadLevelNumber(0);
	}

	void Update()
	{
		bool tap = Input.GetMouseButtonUp(0);

		if(IsTutorialDisplayed() && tap && tutorialJustShown == false)
		{
			tutorial.gameObject.SetActive(false);
		}
		tutorialJustShown = false;

		switch(state)
		{
		case EGameState.Loading:
			if(WorldScript.instance != null && WorldScript.instance.state == WorldScript.EState.Idle)
				SetState(EGameState.Title);
			break;
		case EGameState.Title:
			// The ad's image may still be loading from the cache when the title opens
			if(startupAdShown == false)
				startupAdShown = DramemexAdPanelScript.instance.ShowAd();
			break;
		case EGameState.Ingame:
			if(GameSceneScript.instance.IsGameOver())
				SetState(EGameState.LevelEnd);
			break;
		case EGameState.LevelEnd:
			if(tap)
				SetState(EGameState.Title);
			break;
		}
	}

	/*****************************************************************************
	 * SetState
	 * @brief Close the panel of the state being left and open the new one's
	 *****************************************************************************/
	public void SetState(EGameState newState)
	{
		// Back from the options panel, to the game or the title it was opened on
		if(newState == EGameState.Ingame && (state == EGameState.Ingame || optionsPanel.GetPanelState() == PanelScript.EState.Open))
		{
			ClosePanel(optionsPanel);
			return;
		}

		EGameState previousState = state;

		ClosePanel(optionsPanel);
		switch(state)
		{
		case EGameState.Title:
			ClosePanel(titlePanel);
			break;
		case EGameState.Shop:
			ClosePanel(ShopPanelScript.instance);
			break;
		case EGameState.DramemexGames:
			ClosePanel(DramemexGamesPanelScript.instance);
			break;
		}

		state = newState;

		switch(newState)
		{
		case EGameState.Title:
			pushedStates.Clear();
			titlePanel.Open();
			GameSceneScript.instance.SetState(GameSceneScript.EState.Intro);
			break;
		case EGameState.Ingame:
			if(previousState == EGameState.Title)
			{
				GameSceneScript.instance.ShopItemActive(SaveDataScript.instance.GetActiveItem());
				GameSceneScript.instance.SetState(GameSceneScript.EState.Start);
			}
			break;
		case EGameState.LevelEnd:
			if(previousState == EGameState.Ingame)
			{
				SocialControllerScript.instance.SubmitScore(GameSceneScript.instance.Score());
				gamesPlayed++;
				int adInterval = DramemexConfigControllerScript.instance.AdInterval();
				if(adInterval > 0 && gamesPlayed % adInterval == 0)
					AdControllerScript.instance.DisplayInterstitialAd();
			}
			break;
		case EGameState.Shop:
			ShopPanelScript.instance.Open();
			break;
		case EGameState.DramemexGames:
			DramemexGamesPanelScript.instance.Open();
			break;
		}
	}

	void ClosePanel(PanelScript panel)
	{
		if(panel.GetPanelState() != PanelScript.EState.Closed)
			panel.Close();
	}

	// Go to a state, remembering this one for PopState
	public void PushState(EGameState newState)
	{
		if(newState == state)
			return;

		pushedStates.Push(state);
		SetState(newState);
	}

	public void PopState()
	{
		SetState(pushedStates.Pop());
	}

	public bool IsPaused()
	{
		return state != EGameState.Ingame
			|| optionsPanel.GetPanelState() != PanelScript.EState.Closed
			|| IsTutorialDisplayed()
			|| AlertPanelScript.instance.state != AlertPanelScript.EState.Off;
	}

	public void SetTimeScale(float timeScale)
	{
		Time.timeScale = timeScale;
	}

	// Add tokens (times the config's multiplier), save, and show the change
	public void AwardTokens(int tokens, string text)
	{
		SaveDataScript.instance.SetTokens(SaveDataScript.instance.GetTokens() + tokens * DramemexConfigControllerScript.instance.TokenMultiplier());
		SaveDataScript.instance.Save();

		SFXControllerScript.instance.PlaySound(ESound.CollectToken);

		globalPanelScript.tokenDisplay.UpdateValue(SaveDataScript.instance.GetTokens(), text);
	}

	public void DisplayTutorial(Sprite sprite)
	{
		tutorial.sprite2D = sprite;
		tutorial.gameObject.SetActive(true);
		tutorialJustShown = true;
	}

	public bool IsTutorialDisplayed()
	{
		return tutorial.gameObject.activeSelf;
	}
}
