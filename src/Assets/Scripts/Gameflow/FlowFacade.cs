using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

// The flow engine (Facades<FlowFacade>): walks the locations and links of the flow data (Resources/flow.json)
// and runs every ILocationHandler on each change of location.
//
// flow.json: { "startLocation": name, "globalLinks": { link: {...} }, "locations": { name: { "screen": ..., "links": { link: {...} }, ... } } }
// A link goes to "location", or back ("back": true; "backTo": name goes back to the last visit of that location,
// or there if it was not visited), or to the bookmark ("bookmark": true), or where a condition says
// ("condition": name, "true": target, "false": target; a target is a location name or another such object),
// or where GameFlow's "locationOnLinkCount" list says. A link missing from a location is looked up among the global links.
// Going back passes over the locations marked "skipOnBack" (loading screens).
// "setConditions": { name: bool } on a location or a link sets those flow conditions as it is entered or taken.
public class FlowFacade
{
	private const string START_LINK = "Start";
	private const string BACK_LINK = "Back";

	private static List<ILocationHandler> _handlers = new List<ILocationHandler>();

	private JsonData _locations;
	private JsonData _globalLinks;
	private string _startLocation;

	private string _currentLocation;
	private string _previousLocation;
	private Stack<string> _locationStack = new Stack<string>();
	private string _bookmark;
	private Dictionary<string, bool> _conditions = new Dictionary<string, bool>();

	private string _heldLocation;	// a link held back by the shop's navigation hijack
	private string _heldLink;

	private Queue<Action> _pending = new Queue<Action>();
	private bool _changing;

	#region Properties
	public string CurrentLocation
	{
		get { return _currentLocation; }
	}

	public string PreviousLocation
	{
		get { return _previousLocation; }
	}
	#endregion

	public FlowFacade()
	{
		JsonData flow = JsonLoader.data("flow");
		if (flow == null)
		{
			Debug.LogError("FlowFacade: no flow data");
			return;
		}

		_locations = flow.TryGet("locations");
		_globalLinks = flow.TryGet("globalLinks");
		JsonData start = flow.TryGet("startLocation");
		_startLocation = start != null ? (string)start : null;
	}

	#region Handlers
	// Static: GameFlow and LevelLoader add themselves in Awake, before any FlowFacade exists. Kept in ascending priority.
	public static void AddLocationHandler(ILocationHandler handler)
	{
		if (handler == null || _handlers.Contains(handler))
		{
			return;
		}

		int index = 0;
		// With <=, a handler goes after those of equal priority, so equal priorities keep the
		// order they were added in.
		while (index < _handlers.Count && _handlers[index].locationChangePriority <= handler.locationChangePriority)
		{
			index++;
		}
		_handlers.Insert(index, handler);
	}
	#endregion

	#region Navigation
	// Goes to the flow's start location (called once the GUI and the save data are ready).
	public void Begin()
	{
		// Queued like every other change, so a Begin during a change waits for it to end.
		Request(delegate()
		{
			if (_startLocation == null)
			{
				Debug.LogError("FlowFacade: the flow data has no startLocation");
				return;
			}
			Move(START_LINK, Extensions.LoadJson("{}"), _startLocation, false);
		});
	}

	public void FollowLink(string linkName)
	{
		Request(delegate() { TakeLink(linkName, false); });
	}

	public void FollowGlobalLink(string linkName)
	{
		Request(delegate() { TakeLink(linkName, true); });
	}

	public void GoBack()
	{
		// Without a "Back" link, TakeBack gets null and moves with empty link data.
		Request(delegate() { TakeBack(BACK_LINK, FindLink(_currentLocation, BACK_LINK)); });
	}

	// The Escape key: follows the current location's "Back" link when it has one.
	public void CheckForAndTakeBackLink()
	{
		if (FindLink(_currentLocation, BACK_LINK) != null)
		{
			FollowLink(BACK_LINK);
		}
	}

	// Follows the link the shop held back (NewShopScreen.doHijackNavigationAtThisTime), from where it was held, as it
	// would have been followed there (back, backTo), but not held again.
	public void continueNavigation()
	{
		Request(delegate()
		{
			if (_heldLink == null)
			{
				Debug.LogWarning("FlowFacade: continueNavigation with no held link");
				return;
			}

			string from = _heldLocation;
			string linkName = _heldLink;
			_heldLocation = null;
			_heldLink = null;

			// The hijack pushed the shop screen. Popping it keeps the shop out of the back history
			// before the held link is taken.
			if (_locationStack.Count > 0 && _locationStack.Peek() == NewShopScreen.HACK_SCREEN_NAME)
			{
				_locationStack.Pop();
			}

			Debug.Log("FlowFacade: continuing link [" + linkName + "] from [" + from + "]");
			// A non-null from stops Hijack from holding the link a second time.
			TakeLink(linkName, false, from);
		});
	}

	public Stack<string> GetLocationStack()
	{
		return _locationStack;
	}

	public void SetBookmark(string location)
	{
		Debug.Log("FlowFacade: bookmark [" + location + "]");
		_bookmark = location;
	}
	#endregion

	#region Conditions
	public bool GetFlowCondition(string name)
	{
		bool value;
		// A condition that was never set reads as false.
		return _conditions.TryGetValue(name, out value) && value;
	}

	public void SetFlowCondition(string name, bool value)
	{
		_conditions[name] = value;
	}

	// A condition-based entry: { "condition": name, "true": target, "false": target }, else its "location".
	public string ResolveConditionalLink(JsonData item)
	{
		JsonData condition = item.TryGet("condition");
		if (condition == null)
		{
			JsonData location = item.TryGet("location");
			return location != null ? (string)location : null;
		}

		JsonData branch = item.TryGet(GetFlowCondition((string)condition) ? "true" : "false");
		if (branch == null)
		{
			return null;
		}
		// A nested object is resolved recursively. A missing branch gives null, which Go reports
		// as leading nowhere.
		return branch.IsString ? (string)branch : ResolveConditionalLink(branch);
	}
	#endregion

	#region Internals
	// Changes run one at a time: a link followed while handlers or screens react to a change waits for it to end.
	private void Request(Action change)
	{
		_pending.Enqueue(change);
		// A change requested from inside a handler only queues. The outer loop runs it once the
		// current change returns.
		if (_changing)
		{
			return;
		}

		_changing = true;
		try
		{
			while (_pending.Count > 0)
			{
				_pending.Dequeue()();
			}
		}
		finally
		{
			// If a change throws, the rest of the queue stays pending until the next Request.
			_changing = false;
		}
	}

	// from: the location a held link was taken at (it is not held again); null for the current location
	private void TakeLink(string linkName, bool global, string from = null)
	{
		JsonData link = global ? _globalLinks.TryGet(linkName) : FindLink(from ?? _currentLocation, linkName);
		if (link == null)
		{
			Debug.LogWarning("FlowFacade: no " + (global ? "global " : "") + "link [" + linkName + "] from [" + _currentLocation + "]");
			return;
		}

		// Only links taken at the current location can be held back for the shop.
		if (from == null && Hijack(linkName, link))
		{
			return;
		}

		if (link.TryGet("back") != null && (bool)link["back"])
		{
			TakeBack(linkName, link);
			return;
		}

		JsonData backTo = link.TryGet("backTo");
		// A backTo already on the stack pops down to its latest visit and reuses that entry. A
		// backTo that was never visited is pushed like a normal target.
		if (backTo != null && _locationStack.Contains((string)backTo))
		{
			while (_locationStack.Peek() != (string)backTo)
			{
				_locationStack.Pop();
			}
			Move(linkName, link, (string)backTo, true);
			return;
		}

		Go(linkName, link, backTo != null ? (string)backTo : ResolveTarget(linkName, link));
	}

	private bool Hijack(string linkName, JsonData link)
	{
		bool hijack = false;
		try
		{
			hijack = NewShopScreen.doHijackNavigationAtThisTime(_currentLocation, linkName, link);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}

		// Holding a link needs both the shop's consent and a global link named after the shop
		// screen. An exception from the shop counts as no.
		JsonData shopLink = _globalLinks.TryGet(NewShopScreen.HACK_SCREEN_NAME);
		if (!hijack || shopLink == null)
		{
			return false;
		}

		Debug.Log("FlowFacade: link [" + linkName + "] from [" + _currentLocation + "] held back for the shop");
		_heldLocation = _currentLocation;
		_heldLink = linkName;
		NewShopScreen.WAS_NAVIGATIONAL_HIJACK = true;
		NewShopScreen.PREVIOUS_SCREEN = _currentLocation;
		NewShopScreen.HIJACKED_LINK = linkName;
		Move(NewShopScreen.HACK_SCREEN_NAME, shopLink, ResolveTarget(NewShopScreen.HACK_SCREEN_NAME, shopLink), false);
		return true;
	}

	private void Go(string linkName, JsonData link, string target)
	{
		if (target == null)
		{
			Debug.LogWarning("FlowFacade: link [" + linkName + "] from [" + _currentLocation + "] leads nowhere");
			return;
		}

		// Reaching the shop by an ordinary link clears the hijack flag, so the shop won't continue
		// a held link.
		if (target == NewShopScreen.HACK_SCREEN_NAME)
		{
			NewShopScreen.WAS_NAVIGATIONAL_HIJACK = false;
			NewShopScreen.PREVIOUS_SCREEN = _currentLocation;
			NewShopScreen.HIJACKED_LINK = linkName;
		}

		Move(linkName, link, target, false);
	}

	private void TakeBack(string linkName, JsonData link)
	{
		// Needs the current entry plus at least one below it.
		if (_locationStack.Count < 2)
		{
			Debug.LogWarning("FlowFacade: nowhere to go back to from [" + _currentLocation + "]");
			return;
		}

		_locationStack.Pop();
		// Skipped entries are popped, but the bottom one never is. For example, [Menu, Loading,
		// Game] pops Game, then the skipOnBack Loading, and lands on Menu.
		while (_locationStack.Count > 1 && _locations.TryGet(_locationStack.Peek()).TryGet("skipOnBack") != null)
		{
			_locationStack.Pop();
		}
		Move(linkName, link ?? Extensions.LoadJson("{}"), _locationStack.Peek(), true);
	}

	private string ResolveTarget(string linkName, JsonData link)
	{
		if (link == null)
		{
			return null;
		}

		// Gives null while no bookmark is set, and Go then logs that the link leads nowhere.
		if (link.TryGet("bookmark") != null && (bool)link["bookmark"])
		{
			return _bookmark;
		}

		JsonData onCount = link.TryGet("locationOnLinkCount");
		if (onCount != null && GameFlow.Instance != null)
		{
			string location = GameFlow.Instance.ResolveConditionalLinkLocation(linkName, onCount);
			// An empty answer from GameFlow falls through to the condition or location of the
			// link.
			if (!string.IsNullOrEmpty(location))
			{
				return location;
			}
		}

		return ResolveConditionalLink(link);
	}

	private void SetConditions(JsonData data)
	{
		JsonData conditions = data.TryGet("setConditions");
		if (conditions == null)
		{
			return;
		}

		foreach (string name in conditions.Keys)
		{
			SetFlowCondition(name, (bool)conditions[name]);
		}
	}

	private JsonData FindLink(string location, string linkName)
	{
		JsonData link = _locations.TryGet(location).TryGet("links").TryGet(linkName);
		// A location's own link wins over a global link of the same name.
		return link ?? _globalLinks.TryGet(linkName);
	}

	// Current and previous location are set before the handlers run; a handler that rewrites current hands the
	// new location and its data to the ones after it.
	private void Move(string linkName, JsonData linkData, string target, bool alreadyOnStack)
	{
		JsonData locationData = _locations.TryGet(target);
		if (locationData == null)
		{
			Debug.LogError("FlowFacade: unknown location [" + target + "] (link [" + linkName + "] from [" + _currentLocation + "])");
			return;
		}

		_previousLocation = _currentLocation;
		_currentLocation = target;
		if (!alreadyOnStack)
		{
			_locationStack.Push(target);
		}

		// The link's conditions are applied first, so the location's setConditions win for the
		// same name.
		SetConditions(linkData);
		SetConditions(locationData);

		string current = target;
		// Iterates over a copy because destroyed handlers are removed inside the loop.
		foreach (ILocationHandler handler in _handlers.ToArray())
		{
			UnityEngine.Object unityObject = handler as UnityEngine.Object;
			// A destroyed Unity object compares equal to null only through Unity's overloaded ==.
			// The object cast checks that a reference is really there.
			if ((object)unityObject != null && unityObject == null)
			{
				_handlers.Remove(handler);
				continue;
			}

			string before = current;
			try
			{
				handler.ChangeLocation(_previousLocation, ref current, linkName, linkData, locationData);
			}
			catch (Exception e)
			{
				// A throwing handler is logged and the ones after it still run.
				Debug.LogException(e);
			}

			if (current != before)
			{
				JsonData newData = _locations.TryGet(current);
				if (newData == null)
				{
					Debug.LogError("FlowFacade: handler " + handler + " chose unknown location [" + current + "]");
					// A rejected choice is undone, so later handlers see the location as it was
					// before.
					current = before;
					continue;
				}

				Debug.Log("FlowFacade: " + handler.GetType().Name + " changed the location [" + before + "] to [" + current + "]");
				locationData = newData;
				_currentLocation = current;
				// The rewritten location replaces the top entry, so going back skips the location
				// that was overridden.
				_locationStack.Pop();
				_locationStack.Push(current);
			}
		}

		Debug.Log("FlowFacade: [" + _previousLocation + "] --" + linkName + "--> [" + _currentLocation + "]");
	}
	#endregion
}
