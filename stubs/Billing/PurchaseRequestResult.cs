// Stand-in for the billing service's PurchaseRequestResult: what PurchaseFacade.purchase answers at once (the outcome comes later by event).
public enum PurchaseRequestResult
{
	Requested,
	UnknownProduct,
	NoProductData
}
