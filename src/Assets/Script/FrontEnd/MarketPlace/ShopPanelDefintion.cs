/*
 * Holds the serializable description of one shop panel: a name, an internal purchase id, a banner
 * resource name, localisation keys for its title, subtitle, banner, combination and feature texts,
 * and three "new" flags.
 */
using System;
using UnityEngine;

[Serializable]
public class ShopPanelDefinition
{
    public string name;
    public string internalPurchaseID;

    public string bannerResourcesName;
    public string titleTextLocalKey;
    public string subTitleTextLocalKey;
    public string bannerTextOneLocalKey;
    public string bannerTextTwoLocalKey;
    public string bannerTextThreeLocalKey;
    public string combiTextOneLocalKey;
    public string combiTextTwoLocalKey;
    public string featuresOneLocalKey;
    public string featuresTwoLocalKey;
    public string featuresThreeLocalKey;

    public bool showNewOne = true;
	public bool showNewTwo = true;
	public bool showNewThree = true;
}
