/*
 * Holds the player's persistent progression: points, per-type upgrade levels, unlocked character
 * ids, and a credit supply that refills over real time. Character definitions, the main-menu list
 * and the refill period are read lazily from JSON through JsonLoader. Saving goes through the
 * PersistentBehaviour Load and Save overrides under one key. Setters flag _markedForSave, and
 * Update runs credit replenishment every frame. Load replays the replenishment so that time spent
 * away is credited, and the listener actions announce each load.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PointsAndUpgrades : PersistentBehaviour
{
    /// <summary>
    /// Raised by CallLoadListeners with the loaded point total, after a load or a reset.
    /// </summary>
    public Action<int> onPointsLoaded;
    public Action<PointsAndUpgrades> onUpdgradesLoaded;
    public Action <List<int>>onUnlockedCharsLoaded;


    //static ref to this singleton
    private static PointsAndUpgrades _instance = null;

    //
    //public members
    //

    public static PointsAndUpgrades Instance
    {
        get
        {
            return _instance;
        }
    }

    const int INITIAL_CREDIT_CAP = 3;                        // initial credit cap


    /// <summary>
    /// Seconds per replenished credit, read from the pricelist entry in minutes, so 10 minutes
    /// gives 600. The value is cached only once positive, so a zero entry is looked up again on
    /// every access.
    /// </summary>
    private float REPLENISH_CREDIT_TIME {
        get {
            if (_replenishCreditTime <= 0) {
                _replenishCreditTime = (int)JsonLoader.data("pricelist")[ "storyCreditReplenishMinutes"] * 60f;
            }
            return _replenishCreditTime;
        }
    }

    public int points {
        get {
            return _points;
        }
        set {
            // Any assignment, even of the same value, marks the data for saving.
            _points = value;
            _markedForSave = true;
        }
    }

    private bool hasShownCreditsHelp {
        get {
            return Facades<FlowFacade>.Instance.GetFlowCondition("HasShownCreditsHelp");
        }
        set {            
            // On the web player the flag is forced to true, whatever value is passed.
            if (Application.isWebPlayer) {
                value = true ;
            }
            // Stored as a flow condition in FlowFacade rather than in a field here, although Save
            // also writes it.
            Facades<FlowFacade>.Instance.SetFlowCondition("HasShownCreditsHelp", value);
        }
    }


    public int credits {
        get {
            // While a starting gift remains, credits and creditCap both report the gift, and the
            // regular pool and its timer are bypassed.
            if (_initialCreditGift != 0) {
                return _initialCreditGift;
            }
            return _credits;
        }
        set {
            // The gift can only go down: with a gift of 5, setting 4 leaves 4, while setting 6 is
            // ignored.
            if (_initialCreditGift != 0) {
                int oldValue = _initialCreditGift;
                // only send a positive value to initialCreditGift
                if (value < _initialCreditGift) { 
                    _initialCreditGift = value;
                    _markedForSave = true;
                    
                    // Spending the last of the gift switches to the regular pool at zero credits
                    // and starts the timer, so the first regular credit arrives one period later.
                    if (_initialCreditGift == 0 && oldValue > 0) {
                        // this will trigger the replenish start time
                        _credits  = 0;
                        _replenishStartTime = DateTime.Now;
                        _markedForSave = true;
                    }
                }
                return;
            }

            // The timer starts only when credits leave the cap. With 3 of 3, spending one starts
            // it now; spending another at 2 leaves it running, so progress toward the next credit
            // is kept. The clamp keeps credits in 0.._creditCap, so with cap 3, setting 5 gives 3
            // and setting -1 gives 0.
            float oldCreditValue = _credits;

            _credits = Mathf.Clamp(value, 0, _creditCap);

            Debug.Log("set credits to " + _credits  );

            // If we were at max credits before we need to start the replenish timer
            if (oldCreditValue > _credits && oldCreditValue == _creditCap) {
                _replenishStartTime = DateTime.Now;
            }

            _markedForSave = true;
        }
    }

    public bool replenishingCredit {
        get {
            // False while the start time is DateTime.MinValue, because the elapsed seconds then
            // far exceed the period.
            return replenishTimeRemaining > 0;
        }
    }
    public float replenishTimeRemaining {
        get {
            // Never negative, so a finished period reads as 0 until UpdateCreditReplenishment adds
            // the credit.
            return Mathf.Max(0, REPLENISH_CREDIT_TIME - secondsSinceReplenishStarted);
        }
    }

    private float secondsSinceReplenishStarted
    {
        get
        {
            // Measured with DateTime.Now, so the result follows the local clock.
            return (float)DateTime.Now.Subtract(_replenishStartTime).TotalSeconds;
        }

    }

    public bool _pHasMadeAllPurchases
    {
        get
        {
            return _hasMadeAllPurchases;
        }
        set
        {
            // Only true is acted on; assigning false leaves an earlier true in place, so a missing
            // flag in Load does not clear it.
            if (value == true)
            {
                _hasMadeAllPurchases = true;

                // we'll we have hooked this up as a listener to the Purchase Facade
                if (PurchaseFacade.Instance != null)
                {
                    // so lets register the change with the purchaseFacade for future checks (this in turn set a field in the account api for tracking)
                    PurchaseFacade.Instance.RegisterAllPurchasesMade();
                }
            }
        }
    }

    void UpdateCreditReplenishment()
    {
        // Nothing refills while the gift lasts or while credits sit at the cap.
        if (_initialCreditGift > 0)
        {
            return;
        }
        // We don't need to replenish credits if we are already at max
        if (_credits == _creditCap)
        {
            return;
        }

        // Adds one credit per full period elapsed. Example: period 600, 1500 s elapsed, 1 of 3
        // credits. timeRemaining goes -900, then -300, then 300 while credits go 1, 2, 3, and the
        // loop stops at the cap.
        float timeRemaining = REPLENISH_CREDIT_TIME - secondsSinceReplenishStarted;

        if (timeRemaining < 0) {
            while (timeRemaining < 0 && _credits < _creditCap) {

                timeRemaining += REPLENISH_CREDIT_TIME;

                _credits ++;
            }

            // If we still need more credits after setting ourselves to max then we need to reset the "start" time
            if (_credits < _creditCap) {
                // Below the cap the timer restarts from now, and any part-period already elapsed
                // is not carried over. With cap 5 in the example above, credits stop at 3, and the
                // 300 s already run toward the next credit are dropped.
                _replenishStartTime = DateTime.Now;
            }
            else {
                // MinValue marks that no replenishment is running; replenishTimeRemaining then
                // reports 0.
                _replenishStartTime = DateTime.MinValue;
            }
        }
    }

    public int creditCap {
        get {
            if (_initialCreditGift != 0) {
                return _initialCreditGift;
            }
            return _creditCap;
        }
        set {
            float oldValue = _creditCap;
            // The cap can only grow; a smaller value leaves it unchanged.
            _creditCap = Mathf.Max(_creditCap, value);

            // Each rise adds one credit bounded by the new cap, whether or not credits were full.
            // The credits read here is the property, which returns the gift while one is active.
            // Example: 2 of 3 with the cap raised to 4 gives 3.
            if (oldValue < _creditCap) {
                // If we were at max and our cap has just changed, we want to award ourselves an automatic credit
                _credits = Mathf.Min(credits + 1, _creditCap);
            }

            _markedForSave = true;
        }
    }

    public int GetUpgradeLevel( GameDefines.UPGRADE upgrade) {
        // Indexed by enum value into the array of NUM_TYPES entries allocated in Awake.
        return _upgradeLevel[(int)upgrade];
    }
    public void SetUpgradeLevel(GameDefines.UPGRADE upgrade, int value) {
        _upgradeLevel[(int)upgrade] = value;
        _markedForSave = true;
    }
    public bool IsCharacterUnlocked(string charName) {
        // Unknown names map to -1 and therefore count as locked.
        return IsCharacterUnlocked(GetCharacterUniqueIdFromName(charName));
    }

    public bool IsCharacterUnlocked(int charUniqueId) {
        if (charUniqueId == -1){
            return false;
        }
        // These three ids count as unlocked without being in the saved list. They are added with
        // doCheck false, which skips the check that would call back into this method. Id 19 also
        // depends on the GlobalInGameData device flag.
        if (charUniqueId == 12 || charUniqueId == 0  || charUniqueId == 19) { // only available in on class but always unlocked

            if (_unlockedList.Contains(charUniqueId) == false) RegisterCharacterUnlock(charUniqueId, false);
            if (charUniqueId == 19){
                return GlobalInGameData._pIsSonyDevice; // only available in on class but always unlocked
            }
            return true; // only available in on class but always unlocked
            
        }
        
        // Linear search of the unlock list; the -1 placeholder in it cannot match, because -1 is
        // rejected above.
        foreach(int item in _unlockedList) {
            if (item == charUniqueId){
                return true;
            }
        }
        return false;
    }

    public void RegisterCharacterUnlock(int charUniqueId, bool doCheck = true)
    {
        // The status becomes avail before the duplicate check, so it is set even for an id that is
        // already unlocked.
        CharacterInfo charInfo = GetCharacterInfoFromUniqueId(charUniqueId);
        charInfo._status = "avail";

        if (doCheck == true)
        {
            if (IsCharacterUnlocked(charUniqueId) == true)
                return;
        }

        _unlockedList.Add(charUniqueId);

        string statName = GetUnlockAchievementStatNameFromUniqueId(charUniqueId);

        // The stat-name lookup returns INVALID for unknown ids, so only known characters with a
        // stat name set a stat.
        if (statName != null && statName != "INVALID")
            AchievementSystem.Instance.stats.SetStatBoolean(statName, true);
    }

     //
    //internal private
    //

    void Awake()
    {
        // A later instance returns before allocating anything, leaving Instance pointing at the
        // first.
        if (_instance != null) // Are we the first instance?
        {
            // We are a dupe, which are expected since pages on the website share the same web context, and instantiate this object on load.
            return;
        }
        _instance = this;   // we are the first and only instance

        // Must exist before Reset, which writes into it.
        _upgradeLevel = new int[(int)GameDefines.UPGRADE.NUM_TYPES];

        Reset();


        DontDestroyOnLoad(this.gameObject);

        // If we are on a web build we need to auto set the ShowCreditsHelp to true
        if (Application.isWebPlayer) {
            // Goes through the property, which writes the flow condition that Reset just cleared.
            hasShownCreditsHelp = true;
        }
    }

    void Update()
    {
        UpdateCreditReplenishment();
    }

    readonly string _cUnlockedCharNodeName = "unlockedChars";

    void Reset()
    {
        _points = 0;
        // Clears only the first five slots, the same span that Load and Save handle; NUM_TYPES
        // sizes the array.
        for (int i = 0, length = 5 ; i < length; i++) {
            _upgradeLevel[i] = 0;
        }

        // Matches INITIAL_CREDIT_CAP, the floor that Load enforces for this level.
        _upgradeLevel[(int)GameDefines.UPGRADE.CREDIT_CAP] = 3;

        _unlockedList = new List<int>();
        // The -1 placeholder survives Load, which removes every other id, and it never counts as
        // an unlock.
        _unlockedList.Add(-1);//invalid

        ResetCredits();
    }

    /// <summary>
    /// Does not touch _initialCreditGift, so a remaining gift still masks these values.
    /// </summary>
    void ResetCredits() {
        _creditCap = 3;
        _credits = _creditCap;
        _replenishStartTime = DateTime.MinValue;
        hasShownCreditsHelp = false ;

    }

    //
    // PersistentBehaviour
    //
    public override bool isGlobal
    {
        get { return false; }
    }

    public override string persistenceKey {
        get { return "pointsandupgrades"; }
    }

    /// <summary>
    /// Null data, meaning no save exists, resets to defaults and still notifies the listeners.
    /// </summary>
    public override void Load(LitJson.JsonData data)
    {
        if (data == null) {
            Reset();
            CallLoadListeners();
            return;
        }
        
        _points = (int)data["points"];
        
        for (int index = 0, length = 5 ; index < length; index ++ ){
            GameDefines.UPGRADE uType =  GameDefines.GlobalDefines.GetUpgradeByIndex( index ) ;
            // Each upgrade is read under its enum name from GetUpgradeByIndex, the same key Save
            // writes.
            _upgradeLevel[index] = (int)data[uType.ToString()];
        }

        // Ensure credit cap has at least its intial value
        if (_upgradeLevel[(int)GameDefines.UPGRADE.CREDIT_CAP] < INITIAL_CREDIT_CAP) {
            // Raises an older save's credit-cap upgrade to the starting level of 3.
            _upgradeLevel[(int)GameDefines.UPGRADE.CREDIT_CAP] = INITIAL_CREDIT_CAP;
        }

        _unlockedList.RemoveAll(id => id != -1); // the save's unlocks replace those of the save loaded before
        LitJson.JsonData jData = data[_cUnlockedCharNodeName] as LitJson.JsonData;
        if (jData.Count > 0)
        {
            for (int i = 0; i < jData.Count; i++)
            {
                // Duplicate ids in the save are skipped, and a saved -1 matches the kept
                // placeholder.
                if (_unlockedList.Contains((int)jData[i]) == false) _unlockedList.Add((int)jData[i]);
            }
            
        }

        // Runs before the credit fields below are read, so a listener that reads credits sees the
        // values held before this load.
        CallLoadListeners();


        _replenishStartTime = Extensions.DateTimeFromString((string)data["replenishStartTime"]);
        _credits= (int) data["credits"];
        _creditCap =(int) data["creditCap"];        

        // Optional key; when it is absent the current gift, 5 by default, stays.
        if (data.TryGet("initialCreditGift" ) != null) {
            _initialCreditGift = (int)data["initialCreditGift"];
        }

        LitJson.JsonData test = data.TryGet("hasShownCreditsHelp");
        // A missing key counts as false, and the property setter still forces true on the web
        // player.
        hasShownCreditsHelp = test != null ?(bool) test: false;
        test = null;


       test = data.TryGet("hasMadeAllPurchases");
        _pHasMadeAllPurchases = test != null ? (bool)test: false;
        // So that when we load the credit cap set a few seconds ago is based and caclulated on the replenishStartTime and any time taken
        UpdateCreditReplenishment();
    }

    // tells the load listeners, after a save is loaded or, with none, after Reset
    void CallLoadListeners()
    {
        // Each action is raised only if something has subscribed to it.
        if (onPointsLoaded != null)
        {
            onPointsLoaded(_points);
        }

        if (onUpdgradesLoaded != null)
        {
            onUpdgradesLoaded(this);
        }

        if (onUnlockedCharsLoaded != null)
        {
            onUnlockedCharsLoaded(this._unlockedList);
        }
    }

    public override string Save()
    {
        // BeginJson and EndJson bracket the writes, and every key matches the name Load reads.
        LitJson.JsonWriter writer = Extensions.BeginJson();

        writer.WriteValue("points", _points);

        for (int index = 0, length = 5 ; index < length; index ++ ){
            GameDefines.UPGRADE uType =  GameDefines.GlobalDefines.GetUpgradeByIndex( index ) ;
            writer.WriteValue(uType.ToString(), _upgradeLevel[index]);
        }

        if (_unlockedList != null)
        {
            // The -1 placeholder is written too; Load skips it because the list already holds it.
            writer.WriteList(_cUnlockedCharNodeName, _unlockedList);
        }


        writer.WriteValue("replenishStartTime", _replenishStartTime.DateTimeToString() );
        writer.WriteValue("credits", _credits);
        writer.WriteValue("creditCap", _creditCap);

        writer.WriteValue("hasShownCreditsHelp", hasShownCreditsHelp);

        writer.WriteValue("hasMadeAllPurchases", _hasMadeAllPurchases);

        // Written even when zero, so once the gift is spent a reload reads 0 instead of keeping
        // the default 5.
        writer.WriteValue("initialCreditGift", _initialCreditGift);

        return Extensions.EndJson();
    }

    //
    //public methods
    //
    public int GetCharacterUniqueIdFromName(string name)
    {
        return GetCharacterUniqueIdFromName(ref name);
    }

    public int GetCharacterUniqueIdFromName(ref string name)
    {
        // INVALID is the name GetCharacterNameFromUniqueId gives unknown ids, so that round trip
        // yields -1 without a search.
        if (name == "INVALID")
        {
            return -1;
        }
        EnsureCharacterInfo();
        // Linear scan in which the first character with a matching name wins; no match gives -1.
        foreach (KeyValuePair<int, CharacterInfo> pair in _characterInfo)
        {
            if (pair.Value._name == name)
            {
                return pair.Key;
            }
        }

        return -1;
    }

     public string GetCharacterStatusFromUniqueId(int uId)
    {
        EnsureCharacterInfo();
        CharacterInfo charInfo = GetCharacterInfoFromUniqueId(uId);

        return charInfo == null ? "INVALID" : charInfo._status;
    }
    public bool IsCharacterValidForPublicDisplay(int uId) {
        EnsureCharacterInfo();
        CharacterInfo charInfo = GetCharacterInfoFromUniqueId(uId);
        if (charInfo == null) {
            return false;
        }

        // Checked first, so an unAvail status hides a character even when it is id 19 on a
        // matching device.
        if (charInfo._status == "unAvail")
        {
            return false;
        }

        if (uId == 19) {
            return GlobalInGameData._pIsSonyDevice;
        }

        if (charInfo._status == "sonyOnly")
        {
            return GlobalInGameData._pIsSonyDevice;
        }
        return true;
    }

    public bool IsCharacterValidForPublicUse(int uId)
    {
        EnsureCharacterInfo();
        CharacterInfo charInfo = GetCharacterInfoFromUniqueId(uId);
        if (charInfo == null)
        {
            return false;
        }
        // Unlike the display check, a coming status is shown but not usable.
        if (charInfo._status == "coming")
        {
            return false;
        }
        if (charInfo._status == "unAvail")
        {
            return false;
        }
        if (charInfo._status == "sonyOnly" || uId == 19 )
        {
            return GlobalInGameData._pIsSonyDevice;
        }
        return true;
    }

    public int GetCharacterPrice(int uniqueId)
    {
        CharacterInfo charInfo = GetCharacterInfoFromUniqueId(uniqueId);
        // Unknown ids report int.MaxValue rather than 0.
        return charInfo == null ? int.MaxValue : charInfo._cost;
    }

    public string GetCharacterNameFromUniqueId(int uniqueId)
    {
        CharacterInfo charInfo = GetCharacterInfoFromUniqueId(uniqueId);
        return charInfo == null ? "INVALID" : charInfo._name;
    }

    public string GetUnlockAchievementStatNameFromUniqueId(int uniqueId)
    {
        CharacterInfo charInfo = GetCharacterInfoFromUniqueId(uniqueId);
        return charInfo == null ? "INVALID" : charInfo._unlockAchiString;
    }

    public CharacterInfo GetCharacterInfoFromUniqueId(int uniqueId)
    {
        if (uniqueId == -1) {
            return null;
        }
        EnsureCharacterInfo();
        if (_characterInfo.ContainsKey(uniqueId))
        {
            return _characterInfo[uniqueId];
        }

        return null;
    }

    public CharacterInfo GetCharacterInfoForTitlePromo() {
        EnsureCharacterInfo();
        Debug.Log("GetCharacterInfoForTitlePromo: " + this._titlePromoCharacterUniqueId ) ;
        return GetCharacterInfoFromUniqueId(this._titlePromoCharacterUniqueId);
    }

    public int GetWeightedRandomIndex()
    {
        int count = _mainMenuCharacterList.Count;
        // The running totals are built once and cached. A total of zero leaves the threshold
        // non-positive, so the build repeats on the next call.
        if (_precalculatedWeightedIndexThreshold <= 0)
        {
            _precalculatedWeightedValues = new int[count];
            int weightedIndexThreshold = 0;
            for (int i = 0; i < count; i ++)
            {
                int characterUniqueId = (int)_mainMenuCharacterList[i];
                CharacterInfo charInfo = GetCharacterInfoFromUniqueId(characterUniqueId);
                int charWeight = charInfo._menuWeighting;
                bool charValid = IsCharacterValidForPublicDisplay(characterUniqueId);

                if (charValid == true)
                {
                    weightedIndexThreshold += charWeight;
                    // Each valid entry stores the running total up to and including itself, and
                    // invalid ones store -1. Example: weights 2, invalid, 3 give [2, -1, 5] and a
                    // total of 5.
                    _precalculatedWeightedValues[i] = weightedIndexThreshold;
                }
                else
                {
                    _precalculatedWeightedValues[i] = -1;
                }
            }
            _precalculatedWeightedIndexThreshold = weightedIndexThreshold;
        }

        // The upper bound of the int overload is excluded, so the roll is 0..total-1.
        int randomIndex = UnityEngine.Random.Range(0, _precalculatedWeightedIndexThreshold);
        for (int i = count - 1; i >= 0; i --)
        {
            if (_precalculatedWeightedValues[i] == -1) continue;

            // The lower bound is the previous valid running total. In the example, index 2 takes 2
            // from index 0, skipping the -1, so rolls 2..4 pick index 2 and rolls 0..1 pick index
            // 0.
            int lowerWeightPrefix = 0;
            for (int j = i - 1; j >= 0 && lowerWeightPrefix == 0; j--) // the nearest valid entry below (invalid ones are -1)
            {
                lowerWeightPrefix = Mathf.Max(0, _precalculatedWeightedValues[j]);
            }
            if (randomIndex < _precalculatedWeightedValues[i] && randomIndex >= lowerWeightPrefix)
            {
                return i;
            }

        }
        
        Debug.LogWarning("Couldn't find a valid weighted index for display");
        // Reached when the total is zero, since Range(0, 0) gives 0 and no entry's range holds it.
        return 0; // default to the first one on the weighted list

    }

    public CharacterInfo GetRandomCharacterInfoFromMainMenuList()
    {
        EnsureCharacterInfo();
        Debug.Log("GetRandomCharacterInfoFromMainMenuList");
        int randomIndex = GetWeightedRandomIndex();
        // The index points into _mainMenuCharacterList, whose entries are character ids.
        int characterUniqueId = (int)_mainMenuCharacterList[randomIndex];
        return GetCharacterInfoFromUniqueId(characterUniqueId);
    }

    public int GetNumberOfPointsRequiredToBuyAllUnPurchasedUpgradesAndCharacters() {
        int count = 0;

        EnsureCharacterInfo();
        if (_characterInfo != null) {
            foreach (KeyValuePair<int, CharacterInfo> character in _characterInfo) {
                if (this.IsCharacterUnlocked(character.Value._uniqueId) || character.Value._status == "coming" || character.Value._status == "unAvail") {
                    continue;
                }
                count += character.Value._cost;
            }
        }

        // For each level 1..9, every one of the first five upgrades still below that level adds
        // the cost of reaching it. Example: an upgrade at level 7 adds _costOverrides[7] and [8],
        // the costs for levels 8 and 9.
        for (int i = 1 ; i < 10; i ++) {
            for (int index = 0, length = 5 ; index < length; index++) {
                if (_upgradeLevel[index] >= i) {
                    continue;
                }
                count += UpgradeScreen.UpgradeBar._costOverrides[i - 1];
            }
        }

        return count;
    }
    public bool GetRandomCharacterInfoFromMainMenuListUNOWNED(ref CharacterInfo charInfo)
    {
        charInfo = null;
        EnsureCharacterInfo();
        Debug.Log("GetRandomCharacterInfoFromMainMenuList");
        // Starts at a random position and walks forward with wrap-around, checking each entry at
        // most once. With 4 entries and a start of 2, the order is 2, 3, 0, 1.
        int randomIndex = UnityEngine.Random.Range(0, _mainMenuCharacterList.Count);

        bool foundUnclaimedCharacter = false;
        int checkCount = 0;

        while (!foundUnclaimedCharacter &&
            checkCount < _mainMenuCharacterList.Count)
        {
            checkCount++;
            if (!IsCharacterUnlocked((int)_mainMenuCharacterList[randomIndex]))
            {
                foundUnclaimedCharacter = true;
                break;
            }

            // lets try the next one in line and loop around if we are at the end of users
            randomIndex ++;
            if (randomIndex >= _mainMenuCharacterList.Count)
            {
                randomIndex = 0;
            }
        }

        // if we couldnt find an unclaimed character, fail and return
        if (!foundUnclaimedCharacter)
            return false;

        // we found one, lets get the server ID from the main menu character list
        int characterUniqueId = (int)_mainMenuCharacterList[randomIndex];

        // and get the characterInfo
        charInfo = GetCharacterInfoFromUniqueId(characterUniqueId);

        return true;

    }


    public bool GetRandomCharacterInfoFromMainMenuListUNOWNEDAndPlayable(ref CharacterInfo charInfo, bool doIncludeComingSoon = false)
    {
        charInfo = null;
        EnsureCharacterInfo();
        Debug.Log("GetRandomCharacterInfoFromMainMenuList");
        int randomIndex = UnityEngine.Random.Range(0, _mainMenuCharacterList.Count);

        bool foundUnclaimedCharacter = false;
        int checkCount = 0;

        while (!foundUnclaimedCharacter &&
            checkCount < _mainMenuCharacterList.Count)
        {
            checkCount++;
            if (!IsCharacterUnlocked((int)_mainMenuCharacterList[randomIndex]) )
            {
                // A locked character qualifies only with a playable status: avail, new, coming
                // when requested, or device-only on a matching device.
                string status = GetCharacterStatusFromUniqueId((int)_mainMenuCharacterList[randomIndex]);
                if ( status == "avail" || status == "new"
                    || ( doIncludeComingSoon && status == "coming")
                    || ( status == "sonyOnly" && GlobalInGameData._pIsSonyDevice )   )
                {
                    foundUnclaimedCharacter = true;
                    break;
                }
            }

            // lets try the next one in line and loop around if we are at the end of users
            randomIndex++;
            if (randomIndex >= _mainMenuCharacterList.Count)
            {
                randomIndex = 0;
            }
        }

        // if we couldnt find an unclaimed character, fail and return
        if (!foundUnclaimedCharacter)
            return false;

        // we found one, lets get the server ID from the main menu character list
        int characterUniqueId = (int)_mainMenuCharacterList[randomIndex];

        // and get the characterInfo
        charInfo = GetCharacterInfoFromUniqueId(characterUniqueId);

        return true;
    }

    //
    //internal private
    //
    void EnsureCharacterInfo()
    {
        // Loads once. If the file or its Characters node is missing, _characterInfo stays null and
        // the next call tries again.
        if (_characterInfo == null)
        {
            LitJson.JsonData data = JsonLoader.data("characterInfo");
            if (data == null){
                return;
            }

            _titlePromoCharacterUniqueId = (int)data["titlePromoCharacter"];
            if (GlobalInGameData._pIsSonyDevice)
            {
                _titlePromoCharacterUniqueId = (int)data["titlePromoCharacterSony"];
            }

            this._mainMenuCharacterList = (LitJson.JsonData)data["mainMenuCharacters"] as LitJson.JsonData;

            data = data.TryGet("Characters") as LitJson.JsonData;
            if (data == null){
                return;
            }
            _characterInfo = new Dictionary<int, CharacterInfo>();
            for (int index = 0, length = data.Count; index < length;  index++) {
                LitJson.JsonData chData = data[index] as LitJson.JsonData;
                if (chData == null){
                    continue; // individual character had an issue in the file
                }
                int uID = (int)chData["uniqueId"];

                string status = (string)chData["status"];

                // Off the matching device, id 19 gets the device-only status whatever the file
                // says, so the display and use checks reject it.
                if (uID == 19 && GlobalInGameData._pIsSonyDevice == false)
                {
                    status = "sonyOnly";
                }

                // Dictionary.Add throws on a repeated uniqueId, so the file must list each id
                // once.
                _characterInfo.Add(
                   uID ,
                    new CharacterInfo(
                        uID,
                        (int)chData["price"],//cost
                        (int)chData["menuWeighting"],
                        (string)chData["name"],
                        (string)chData["menu"],//menu dir
                        (string)chData["tagline"],
                        status,
                        (string)chData["unlockAchiString"]
                        )
                );
            }
        }
    }

    public void TriggerProgressionUnlocks()
    {
        if (GlobalInGameData._pGameFlowLocationHasUnlocks == false)
            return;

        int[] unlockIds = GlobalInGameData.currentUnlockUniqueIds;
        if (unlockIds == null) {
            return;
        }
        if (unlockIds.Length == 0) {
            return;
        }

        for (int i = 0; i < unlockIds.Length; i++)
        {
            // doCheck defaults to true, so ids already unlocked are skipped.
            RegisterCharacterUnlock(unlockIds[i]);
        }
    }

    /// <summary>
    /// Running totals used by GetWeightedRandomIndex; a threshold of -1 means they are not built
    /// yet.
    /// </summary>
    private int[] _precalculatedWeightedValues;
    private int _precalculatedWeightedIndexThreshold = -1;

    private int _points;
    private int[] _upgradeLevel;           // upgrade level per upgrade type
    private int _credits;                    // # of credits remaining
    private int _creditCap;                 // credit limit
    /// <summary>
    /// While this is non-zero, credits and creditCap report it and replenishment is skipped.
    /// </summary>
    private  int _initialCreditGift = 5;
    private bool _hasMadeAllPurchases;

    /// <summary>
    /// DateTime.MinValue means no replenishment is running.
    /// </summary>
    private DateTime _replenishStartTime;                 // time you started to charge credits

    private List<int> _unlockedList;
    private Dictionary<int, CharacterInfo> _characterInfo;
    private int _titlePromoCharacterUniqueId;
    /// <summary>
    /// JSON array of character ids in menu order, read in EnsureCharacterInfo.
    /// </summary>
    private LitJson.JsonData _mainMenuCharacterList;

    /// <summary>
    /// Zero until REPLENISH_CREDIT_TIME first reads a positive value from the pricelist.
    /// </summary>
    float _replenishCreditTime;
}
