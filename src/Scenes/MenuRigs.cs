using System.Collections.Generic;
using LitJson;
using Pooling;
using UnityEngine;

namespace Scenes
{
	// The 3D rigs that menu screens load beside them (location "screen3D": {"load3DScene": <scene>}), and the menu
	// models the screens take from the pool by name: one bundle of blank models under the MenuPool.
	public static class MenuRigs
	{
		public const string MODELS = "MenuModels";	// the screens' poolBundleName

		public static void Register()
		{
			Application.RegisterLevel("RIG_MainMenu", delegate() { Rig("RIG_MainMenu", 1); });
			Application.RegisterLevel("RIG_DualMech", delegate() { Rig("RIG_DualMech", 2); });
		}

		// the menu models under the first scene's MenuPool
		public static void Add(GUIEd_Layout layout)
		{
			AddModels(Object.FindObjectOfType<MenuPool>());
		}

		// A rig GameObject named as its scene: camera, light and its root positions (left to right). The MenuPool
		// goes when a level starts: a rig loaded without one brings the models back.
		public static GUI3DRig Rig(string sceneName, int rootCount)
		{
			if (MenuPool._pInstance == null && Object.FindObjectOfType<MenuPool>() == null)
			{
				AddModels(new GameObject("MenuPool").AddComponent<MenuPool>());
			}

			GUI3DRig rig = new GameObject(sceneName).AddComponent<GUI3DRig>();

			GameObject cameraObject = View.Child(rig, "RigCamera");
			cameraObject.transform.localPosition = new Vector3(0, 1, -6);
			rig.rigCamera = cameraObject.AddComponent<Camera>();
			cameraObject.AddComponent<FrontEndCamera>().defaultScreenResolution = new Vector2(1024, 768);	// one front-end camera: the newest rig's

			GameObject light = View.Child(rig, "Light");
			light.transform.localRotation = Quaternion.Euler(50, -30, 0);
			rig.directionalLightSource = light.AddComponent<Light>();

			rig.rootPositions = new Transform[rootCount];
			for (int i = 0; i < rootCount; i++)
			{
				rig.rootPositions[i] = View.Child(rig, "root_" + i).transform;
				rig.rootPositions[i].localPosition = new Vector3((i - (rootCount - 1) * 0.5f) * 3, 0, 0);
				rig.rootPositions[i].localRotation = Quaternion.Euler(0, 180, 0);
			}
			return rig;
		}

		// one blank model for each name the menu screens ask for: characterInfo "menu" names (MainMenu, points
		// screen), "Menu_" + each pool's mech and each location's boss (battle, story and no-credit screens)
		public static void AddModels(MenuPool menuPool)
		{
			List<string> names = new List<string>();
			JsonData characters = JsonLoader.data("characterInfo")["Characters"];
			for (int i = 0; i < characters.Count; i++)
			{
				names.Add((string)characters[i]["menu"]);
			}

			JsonData levels = JsonLoader.data("levels");
			for (int i = 0; i < levels["Pools"].Count; i++)
			{
				names.Add("Menu_" + (string)levels["Pools"][i]["mech"]);
			}
			for (int i = 0; i < levels["Locations"].Count; i++)
			{
				names.Add("Menu_" + (string)levels["Locations"][i]["boss"]);
			}

			List<ObjectPoolBundleInfo> items = new List<ObjectPoolBundleInfo>();
			foreach (string name in names)
			{
				if (!name.Contains("INVALID") && !items.Exists(item => item.referencePrefab.name == name))
				{
					GameObject model = PoolBundleBuilder.Template(name);
					model.AddComponent<MeshRenderer>().sharedMaterial = new Material();
					items.Add(PoolBundleBuilder.Item(model, 1));
				}
			}

			PoolBundleBuilder.Build(MODELS, items.ToArray()).transform.parent = menuPool.transform;
		}
	}
}
