/*
 * Creates the HUD from the `HudParts` prefabs under a "Hud" child of the GUI transform, at Awake.
 * It keeps one instance per concrete type, and the static getters look instances up by that type
 * through the singleton. `SetHudEnabled` shows or hides the whole HUD by toggling that child.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ZalvaTor.Core;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Hud.Parts;

namespace ZalvaTor.Gui.Hud {
	
	public class HudManager : Manager<HudManager> {

		public List<HudPart> HudParts = new List<HudPart>();

		public Transform HudTransform { get; protected set; }

		/// <summary>
		/// Keyed by the prefab's runtime type, so at most one part of each concrete type exists.
		/// </summary>
		Dictionary<Type, HudPart> hudParts = new Dictionary<Type, HudPart>();

		protected override void AwakeManager() {
			HudTransform = VerifyTransformChild(CoreTransforms.Gui, "Hud");
			Vector3 pos = HudTransform.localPosition;
			// Pushes the HUD 5 units forward of the GUI camera rig along local z.
			pos.z = 5;
			HudTransform.localPosition = pos;

			LoadHuds();
		}

		void LoadHuds() {
			hudParts = new Dictionary<Type, HudPart>();

			foreach(HudPart hudPart in HudParts) {
				AddHudPartByPrefab(hudPart);
			}
		}
		
		/// <summary>
		/// Returns null without creating anything when a part of the same type already exists. The
		/// new instance is parented to the HUD and given its position and rotation.
		/// </summary>
		public T AddHudPartByPrefab<T>(T prefab) where T : HudPart {

			if(hudParts.ContainsKey(prefab.GetType())) {
				return null;
			}
			
			T hudPart = (T)Instantiate(prefab);
			
			hudPart.transform.parent = HudTransform;
			hudPart.transform.position = HudTransform.position;
			hudPart.transform.rotation = HudTransform.rotation;
			
			hudParts[prefab.GetType()] = hudPart;
			
			return hudPart;
		}

		/// <summary>
		/// Needs an exact type match: asking for a base type such as `HudPart` does not find
		/// subclasses.
		/// </summary>
		public static T GetHudPart<T>() where T : HudPart {
			if(Instance.hudParts.ContainsKey(typeof(T))) {
				return (T)Instance.hudParts[typeof(T)];
			}
			return null;
		}

		public static HudPart GetHudPart(Type type) {
			if(Instance.hudParts.ContainsKey(type)) {
				return Instance.hudParts[type];
			}
			return null;
		}

		public static HudPart[] GetHudParts() {
			return Instance.hudParts.Values.ToArray();
		}
		
		public void SetHudEnabled(bool enabled) {
			HudTransform.gameObject.SetActive(enabled);
		}
		
	}
	
}
