// Stand-in for the billing service's ProductInformation: one product of the store, as read from src/Resources/products.json.
using System.Collections.Generic;

public class ProductInformation
{
	public string internalProductId { get; internal set; }
	public string price { get; internal set; }
	public string currencyCode { get; internal set; }
	public bool isConsumable { get; internal set; }
	// Parental spending cap units the product uses up (see PurchaseFacade.SpendingPointsRemaining).
	public int spendingPoints { get; internal set; }
	public bool isOwned { get; internal set; }
	// True once the store has answered the product list request.
	public bool hasExternalData { get; internal set; }

	internal readonly Dictionary<string, string> _additionalProperties = new Dictionary<string, string>();

	// null when the product has no such property.
	public string getAdditionalProperty(string key)
	{
		string value;
		return _additionalProperties.TryGetValue(key, out value) ? value : null;
	}

	public int getAdditionalPropertyInt(string key)
	{
		int value;
		return int.TryParse(getAdditionalProperty(key), out value) ? value : 0;
	}
}
