/*
 * Drives tutorial text and one-shot tutorial triggers. Reset loads a "tutorialText" table from a
 * game flow entry, and messages are resolved through that table before the assistant hologram
 * screen shows them. Other code arms triggers with OnMinionCount, OnBossWeaken, OnBossDefeated and
 * OnBoost, and the matching event methods run each armed action once. The instance registers
 * itself with Facades when constructed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TutorialFlow
{
    private LitJson.JsonData _textTable;
	private int              _currentTextIndex;

	private List<string>	_texts = new List<string>();

    private int _minionCount;
	private bool _doMinionCount;
	private bool _doBossWeaken;
	private bool _doBossDefeated;
	private int _minionCountTarget;
	private Action _onMinionCountAction;
    private Action _onBoost;
    private Action _onBossWeaken;
	private Action _onBossDefeated;

    private AssistantLayer _assistantHologram;

    public TutorialFlow()
    {
        Facades<TutorialFlow>.Register(this);
    }

	public string currentText 
	{ 
		get 
		{
			// An empty list yields a placeholder instead of an index error.
			if(_texts == null || _texts.Count == 0)
			{
				return "> no tutorial text";
			}
			else
			{
				return _texts[_currentTextIndex];
			}
		}
	}

    public void ShowFrontEndTutorialMessage(LitJson.JsonData data)
    {
        if (data == null)
        {
            return;
        }

        // Reads "message", then "message2", "message3" and so on, stopping at the first missing
        // key; given message, message2 and message4, only the first two are shown.
        int i = 2;
        string key = "message";
        LitJson.JsonData text = data.TryGet(key);

        _texts.Clear();
        while (text != null)
        {
            _texts.Add((string)text);
            text = data.TryGet(key + i.ToString());
            ++i;
        }
        if (_texts.Count == 0)
            return;

        for (int index = 0; index < _texts.Count; ++index)
            _texts[index] = LookUpTextFromId(_texts[index]);
        
        // Both flags default to true and change only when the data holds a boolean.
        bool useButton     = true;
        bool highlightButton = true;
        text = data.TryGet("useButton");
        if (text != null && text.IsBoolean)
            useButton = (bool)text;

        text = data.TryGet("highlightButton");
        if (text != null && text.IsBoolean)
            highlightButton = (bool)text;

        // _texts itself is passed on, so the hologram receives the same list object that this
        // class clears and refills later.
        ShowFrontEndTutorialMessage(_texts, useButton, highlightButton);
    }

    public void ShowFrontEndTutorialMessage(List<string> texts, bool showButton, bool highlightButton)
    {
        if (texts == null || texts.Count == 0)
        {
            return;
        }
        // The AssistantLayer is looked up once and then cached.
        if (_assistantHologram == null)
        {
            _assistantHologram = Facades<GUILayoutFacade>.Instance.GetScreen("assistantHologram").GetComponent<AssistantLayer>();
        }
        if(_assistantHologram != null)
            _assistantHologram.Show(texts, showButton, highlightButton);
    }

    public void HideFrontEndTutorialMessage()
    {
        if (_assistantHologram != null)
            _assistantHologram.Hide();
    }

	public void Reset(GameFlowEntry entry)
	{
        Debug.Log("Tutorial Flow: Reset.");

        _textTable = entry.GetCustomData("tutorialText");

        // Without a "start" entry the previous texts stay in place.
        LitJson.JsonData start = _textTable.TryGet("start");
        if (start != null)
        {
            _texts.Clear();
            _texts.Add((string)start);
        }

        _currentTextIndex = 0;

		// Every pending trigger is disarmed, so actions armed for the previous entry do not fire.
		_onMinionCountAction = null;
		_minionCount = 0;
		_doMinionCount = false;
		
		_onBossWeaken = null;
		_doBossWeaken = false;
		
		_onBossDefeated = null;
		_doBossDefeated = false;
        _onBoost = null;

    }
    private  const string _cLookUpMessageGameFlow = "LOOK_UP_IN_GAME_FLOW";
    private string LookUpTextFromId(string label)
    {
        // This sentinel label returns the unlock text from GlobalInGameData instead of a table
        // entry.
        if(label == _cLookUpMessageGameFlow)
            return GlobalInGameData._pUnlockText;

        // Labels not found in the table, or any label when no table is loaded, are returned
        // unchanged.
        if (_textTable == null)
            return label;
        LitJson.JsonData text = _textTable.TryGet(label);
        if (text == null)
            return label;
        return (string)text;
    }
    public void SetTextFromId(string label)
    {
        _texts.Clear();
        _currentTextIndex = 0;
        label = LookUpTextFromId(label);
        _texts.Add(label);
    }

	public void IncrementMinionCount()
	{
		if(_doMinionCount)
		{
			++_minionCount;
			// Fires only on exact equality, once, and then stops counting; a target of zero or
			// less never fires.
			if(_minionCount == _minionCountTarget)
			{
				if(_onMinionCountAction != null)
					_onMinionCountAction();
				
				_doMinionCount = false;
			}
		}
	}
	
	public void BossWeaken()
	{
		// Both game flags are cleared while the check and the callback run, then restored. The
		// trigger is disarmed even when no action was set.
		bool inSequence = Game.Instance._pInActionSequence;
		bool playerCutsceneControlled = Game.Instance.player._pCutsceneControlled;
		Game.Instance._pInActionSequence = false;
		Game.Instance.player._pCutsceneControlled = false;
		
		TutorialSpecialAction.checkForBossDefeatedMessage();

		if(_doBossWeaken && _onBossWeaken != null)
		{
            _onBossWeaken();
        }
        Game.Instance._pInActionSequence = inSequence;
		Game.Instance.player._pCutsceneControlled = playerCutsceneControlled;
		_doBossWeaken = false;

    }
	
	public void BossDefeated()
	{
		bool inSequence = Game.Instance._pInActionSequence;
		bool playerCutsceneControlled = Game.Instance.player._pCutsceneControlled;
		Game.Instance._pInActionSequence = false;
		Game.Instance.player._pCutsceneControlled = false;
		
		TutorialSpecialAction.checkForBossDefeatedMessage();
		
		if(_doBossDefeated && _onBossDefeated != null)
			_onBossDefeated();

		Game.Instance._pInActionSequence = inSequence;
		Game.Instance.player._pCutsceneControlled = playerCutsceneControlled;
		_doBossDefeated = false;
	}
	
	public void OnMinionCount(int target, Action action)
    {
		_minionCountTarget = target;
        _onMinionCountAction = action;
		_minionCount = 0;
        _doMinionCount = true;
	}
	
	public void OnBossWeaken(Action action)
	{
		Debug.Log("Tutorial Flow: On boss weaken action set.");
		_onBossWeaken = action;
		_doBossWeaken = true;
	}
	
	public void OnBossDefeated(Action action)
	{
		Debug.Log("Tutorial Flow: On boss defeated action set.");
		_onBossDefeated = action;
		_doBossDefeated = true;
	}

    public void OnBoost(Action action)
    {
        _onBoost = action;
    }
    public void Boost()
    {
        // One-shot: the action is cleared after it runs.
        if(_onBoost != null)
        {
            _onBoost();
            _onBoost = null;
        }
    }
}
