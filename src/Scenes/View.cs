using System.Collections.Generic;
using UnityEngine;

namespace Scenes
{
	// Builds screens in code as the editor did: a screen is an inactive child of the GUIEd_Layout with a
	// GUIEd_Screen and its script; under it GUIEd_Objects placed in fractions of their parent (x, y from its
	// top left); a button is a GUIEd_Object with a GUIEd_Input whose release sends a message to a receiver.
	public static class View
	{
		// Script T on a new screen (inactive until GUIEd_Layout initialises it) named name; layerNames are the
		// screens shown with it, resolved by ResolveLayers once every screen exists.
		public static T Screen<T>(GUIEd_Layout layout, string name, params string[] layerNames) where T : Component
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			Attach(go, layout.transform);

			GUIEd_Screen screen = go.AddComponent<GUIEd_Screen>();
			screen.layerNames.AddRange(layerNames);

			T script = go.GetComponent<T>();
			return (script != null) ? script : go.AddComponent<T>();
		}

		public static GUIEd_Object Object(Component parent, string name, Rect rect, string textid = null)
		{
			GameObject go = Child(parent, name);

			GUIEd_Object obj = go.AddComponent<GUIEd_Object>();
			obj.xoffset = rect.x;
			obj.yoffset = rect.y;
			obj.width = rect.width;
			obj.height = rect.height;

			if (textid != null)
			{
				obj.textid = textid;
			}

			return obj;
		}

		// an inactive template for GUIEd_Object.AddChild
		public static GUIEd_Object Prefab(Component parent, string name, Rect rect, string textid = null)
		{
			GUIEd_Object obj = Object(parent, name, rect, textid);
			obj.gameObject.SetActive(false);
			return obj;
		}

		// gives obj a blank texture, so that it has imageData
		public static GUIEd_Object Image(GUIEd_Object obj)
		{
			obj.image = new Texture2D(4, 4);
			obj.image.name = obj.name;
			return obj;
		}

		// a clipped area that drags its child "content" (GUIEd_DragArea.scrollParent)
		public static GUIEd_DragArea DragArea(Component parent, string name, Rect rect)
		{
			GUIEd_Object area = Object(parent, name, rect);

			GUIEd_Clip clip = area.gameObject.AddComponent<GUIEd_Clip>();
			clip.clipObject = area;

			GUIEd_DragArea dragArea = area.gameObject.AddComponent<GUIEd_DragArea>();
			dragArea.scrollParent = Object(area, "content", new Rect(0, 0, 1, 1));
			return dragArea;
		}

		#region Buttons

		private const string CLICK_SOUND = "pick_up2";

		public static GUIEd_Object Button(Component parent, string name, Rect rect, GameObject receiver, string message, string textid = null)
		{
			GUIEd_Object button = Object(parent, name, rect, textid);
			Clickable(button);
			OnRelease(button, receiver, message, ReceiverItem.ArgType.None, null);
			return button;
		}

		// sends message(arg)
		public static GUIEd_Object ButtonWithArg(Component parent, string name, Rect rect, GameObject receiver, string message, string arg, string textid = null)
		{
			GUIEd_Object button = Object(parent, name, rect, textid);
			Clickable(button);
			OnRelease(button, receiver, message, ReceiverItem.ArgType.String, arg);
			return button;
		}

		// sends message(the pressed GUIEd_Object)
		public static GUIEd_Object ButtonWithSender(Component parent, string name, Rect rect, GameObject receiver, string message, string textid = null)
		{
			GUIEd_Object button = Object(parent, name, rect, textid);
			Clickable(button);
			OnRelease(button, receiver, message, ReceiverItem.ArgType.Sender, null);
			return button;
		}

		// a GUIEd_Input whose release first plays the click (one of the sounds InitScene registers) through the button's Play2DSound
		public static void Clickable(GUIEd_Object button)
		{
			button.gameObject.AddComponent<GUIEd_Input>();
			button.gameObject.AddComponent<Play2DSound>();
			OnRelease(button, button.gameObject, "PlaySound", ReceiverItem.ArgType.String, CLICK_SOUND);
		}

		// one more receiver of the button's release
		public static void OnRelease(GUIEd_Object button, GameObject receiver, string message, ReceiverItem.ArgType argType, object arg)
		{
			GUIEd_Input input = button.GetComponent<GUIEd_Input>();
			input.onReleaseSignals = AddReceiver(input.onReleaseSignals, receiver, message, argType, arg);
		}

		// the editor's wiring: one more receiver on a signal (made when there is none yet)
		public static SignalSender AddReceiver(SignalSender sender, GameObject receiver, string message, ReceiverItem.ArgType argType = ReceiverItem.ArgType.None, object arg = null)
		{
			if (sender == null)
			{
				sender = new SignalSender();
			}
			List<ReceiverItem> receivers = new List<ReceiverItem>(sender.receivers ?? new ReceiverItem[0]);
			receivers.Add(new ReceiverItem(receiver, message, 0, false, argType, arg));
			sender.receivers = receivers.ToArray();
			return sender;
		}

		#endregion

		// Sets every screen's layers from its layerNames.
		public static void ResolveLayers(GUIEd_Layout layout)
		{
			foreach (GUIEd_Screen screen in layout.GetComponentsInChildren<GUIEd_Screen>(true))
			{
				screen.layers.Clear();

				foreach (string layerName in screen.layerNames)
				{
					Transform layer = layout.transform.Find(layerName);

					if (layer != null && layer.GetComponent<GUIEd_Screen>() != null)
					{
						screen.layers.Add(layer.GetComponent<GUIEd_Screen>());
					}
					else
					{
						Debug.LogWarning("View: screen [" + screen.name + "] has no layer [" + layerName + "] yet");
					}
				}
			}
		}

		// a plain GameObject under parent
		public static GameObject Child(Component parent, string name)
		{
			GameObject go = new GameObject(name);
			Attach(go, parent.transform);
			return go;
		}

		// parented with a zero local pose
		private static void Attach(GameObject go, Transform parent)
		{
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
		}
	}
}
