/// <summary>
/// Holds one character's menu, cost and unlock data in public fields set once by the constructor;
/// ToString joins the file name and unique id, for example "knight (3)".
/// </summary>
public class CharacterInfo {
	public int _uniqueId;
	public int _cost;
	public int _menuWeighting;
	public string _name;   //the character's filename
	public string _menuName; //the character's name in the menu
	public string _status;
	public string _tagline;
	public string _unlockAchiString;
	
	/// <summary>
	/// Arguments come in a different order from the fields: menuWeighting is third, and tagline
	/// comes before status.
	/// </summary>
	public CharacterInfo(int uniqueId, int cost, int menuWeighting, string name, string menuName, string tagline, string status, string unlockAchiString) {
		_uniqueId = uniqueId;
		_cost = cost;
		_name = name;
		_menuName = menuName;
		_tagline = tagline;
		_status = status;
		_unlockAchiString = unlockAchiString;
		_menuWeighting = menuWeighting;
	}
	
	public override string ToString() {
		return _name+" ("+_uniqueId+")";
	}
}
