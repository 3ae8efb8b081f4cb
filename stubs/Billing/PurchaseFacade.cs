// Stand-in for the billing service PurchaseFacade: products from src/Resources/products.json, nothing owned, every purchase fails unless a test sets simulateSuccess.
// A purchase that succeeds delivers: a pack is owned, a points bundle adds its "points" to the game's currency.
using System;
using System.Collections.Generic;
using System.Reflection;
using LitJson;
using UnityEngine;

public class PurchaseFacade : MonoBehaviour
{
	// Seconds (real time) the store takes to answer any request.
	const float STORE_REPLY_TIME = 1f;

	// Stand-in only, for tests: purchases requested while it is true succeed.
	public static bool simulateSuccess;

	public static event Action purchaseSuccessfulEvent;
	public static event Action purchaseFailedEvent;
	public static event Action restoreTransactionsSuccessfulEvent;
	public static event Action restoreTransactionsFailedEvent;
	public static event Action productListReceivedEvent;
	public static event Action productListRequestFailedEvent;

	static PurchaseFacade _instance;

	// Made on first use, on its own object that survives level loads; asks the store for the product list at once, as the store plugin does when it starts.
	public static PurchaseFacade Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("PurchaseFacade");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<PurchaseFacade>();
				_instance.LoadProducts();
				_instance.makeProductInfoRequest();
			}
			return _instance;
		}
	}

	struct Reply
	{
		public float time;
		public Action action;
	}

	readonly List<ProductInformation> _products = new List<ProductInformation>();
	readonly List<string> _transactions = new List<string>();
	readonly List<Reply> _replies = new List<Reply>();
	int _spendingPointsCap;
	int _spendingPointsRemaining;

	public bool HasGotProductData { get; private set; }

	// Parental spending cap left, in the products' spendingPoints units; purchases use it up.
	public int SpendingPointsRemaining { get { return _spendingPointsRemaining; } }

	void LoadProducts()
	{
		TextAsset asset = Resources.Load<TextAsset>("products");
		if (asset == null)
		{
			Debug.LogError("PurchaseFacade: no products data");
			return;
		}
		JsonData data = JsonMapper.ToObject(asset.text);
		_spendingPointsCap = (int)data["spendingPointsCap"];
		_spendingPointsRemaining = _spendingPointsCap;
		JsonData products = data["products"];
		for (int i = 0; i < products.Count; i++)
		{
			JsonData p = products[i];
			ProductInformation info = new ProductInformation();
			info.internalProductId = (string)p["id"];
			info.price = (string)p["price"];
			info.currencyCode = (string)p["currencyCode"];
			info.isConsumable = (bool)p["consumable"];
			info.spendingPoints = (int)p["spendingPoints"];
			if (p.ContainsKey("properties"))
			{
				JsonData properties = p["properties"];
				foreach (string key in properties.Keys)
				{
					info._additionalProperties[key] = (string)properties[key];
				}
			}
			_products.Add(info);
		}
	}

	// null for an id the store doesn't sell.
	public ProductInformation getProduct(string productId)
	{
		foreach (ProductInformation info in _products)
		{
			if (info.internalProductId == productId) return info;
		}
		return null;
	}

	// The consumable products (the point bundles) or the others, in data order.
	public List<ProductInformation> getProducts(bool consumable)
	{
		List<ProductInformation> list = new List<ProductInformation>();
		foreach (ProductInformation info in _products)
		{
			if (info.isConsumable == consumable) list.Add(info);
		}
		return list;
	}

	// Online (ExternalMessageHandler's setting): the product list arrives; offline: the request fails.
	public void makeProductInfoRequest()
	{
		Debug.Log("PurchaseFacade: product list requested");
		bool online = ExternalMessageHandler.IsOnline;
		Later(delegate
		{
			if (!online)
			{
				Debug.Log("PurchaseFacade: product list request failed (no connection)");
				Raise(productListRequestFailedEvent);
				return;
			}
			HasGotProductData = true;
			foreach (ProductInformation info in _products)
			{
				info.hasExternalData = true;
			}
			Debug.Log("PurchaseFacade: product list received (" + _products.Count + " products)");
			Raise(productListReceivedEvent);
		});
	}

	// Nobody pays: the outcome is purchaseFailedEvent, unless simulateSuccess was set when it was asked for.
	public PurchaseRequestResult purchase(string productId, int quantity)
	{
		ProductInformation info = getProduct(productId);
		PurchaseRequestResult result = info == null ? PurchaseRequestResult.UnknownProduct
			: !HasGotProductData ? PurchaseRequestResult.NoProductData
			: PurchaseRequestResult.Requested;
		bool succeed = simulateSuccess && result == PurchaseRequestResult.Requested;
		Debug.Log("PurchaseFacade: purchase [" + productId + "] x" + quantity + ": " + result);
		Later(delegate
		{
			if (!succeed)
			{
				Debug.Log("PurchaseFacade: purchase [" + productId + "] failed (not paid)");
				Raise(purchaseFailedEvent);
				return;
			}
			_transactions.Add(productId + " x" + quantity);
			if (!info.isConsumable) info.isOwned = true;
			_spendingPointsRemaining -= info.spendingPoints * quantity;
			int points = info.getAdditionalPropertyInt("points");
			if (points > 0) Deliver(points * quantity);
			Debug.Log("PurchaseFacade: purchase [" + productId + "] succeeded (simulated)");
			Raise(purchaseSuccessfulEvent);
		});
		return result;
	}

	// Online: succeeds, with nothing new to restore (only purchases made in this run are owned); offline: fails.
	public void restoreTransactions()
	{
		Debug.Log("PurchaseFacade: restore transactions requested");
		bool online = ExternalMessageHandler.IsOnline;
		Later(delegate
		{
			Debug.Log("PurchaseFacade: restore transactions " + (online ? "done" : "failed (no connection)"));
			Raise(online ? restoreTransactionsSuccessfulEvent : restoreTransactionsFailedEvent);
		});
	}

	public void RegisterAllPurchasesMade()
	{
		Debug.Log("PurchaseFacade: player has made all purchases");
	}

	public string GetListOfTransactions()
	{
		return "Transactions [" + (_transactions.Count == 0 ? "none" : string.Join(", ", _transactions)) + "]";
	}

	public void ClearAllLocalPurchaseData()
	{
		_transactions.Clear();
		foreach (ProductInformation info in _products)
		{
			info.isOwned = false;
		}
		_spendingPointsRemaining = _spendingPointsCap;
		Debug.Log("PurchaseFacade: local purchase data cleared");
	}

	void Later(Action action)
	{
		_replies.Add(new Reply { time = Time.realtimeSinceStartup + STORE_REPLY_TIME, action = action });
	}

	void Update()
	{
		for (int i = 0; i < _replies.Count; i++)
		{
			if (Time.realtimeSinceStartup < _replies[i].time) continue;
			Action action = _replies[i].action;
			_replies.RemoveAt(i--);
			action();
		}
	}

	// Into GlobalInGameData._pCurrency, which updates the header and the save; found by reflection, Stubs can't see game types.
	static void Deliver(int points)
	{
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			PropertyInfo currency = assembly.GetType("GlobalInGameData")?.GetProperty("_pCurrency");
			if (currency == null) continue;
			currency.SetValue(null, (int)currency.GetValue(null) + points);
			return;
		}
	}

	static void Raise(Action e)
	{
		if (e != null) e();
	}
}
