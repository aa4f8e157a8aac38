/*
 * Shows a message on one text mesh that fades in, stays and fades out, driven by a coroutine.
 * ShowMessage sets the text and applies font properties, which also place the mesh at a viewport
 * point through the GUI camera. It then starts the fade. Coroutines are tracked per text mesh so
 * that a new message stops the previous one's fade.
 */
using UnityEngine;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui;
using ZalvaTor.Gui.Hud.Parts;
using System.Collections;
using System.Collections.Generic;

namespace OpenCity.Gui.Hud.Parts 
{
	public class MessageHudPart : HudPart 
	{
		public TextMesh TextMedium;
		public struct FontProperties
		{
			public Color Color;
			public int FontSize;
			public FontStyle FontStyle;
			public float CharacterSize;
			public Vector2 ViewportPosition;

			/// <summary>
			/// FontStyle is left at its default, FontStyle.Normal; viewport (0.5, 0.5) is the
			/// screen centre.
			/// </summary>
			public static FontProperties Default = new FontProperties () {
				Color = Color.white,
				FontSize = 40,
				CharacterSize = 0.25f,
				ViewportPosition = new Vector2(.5f, .5f),
			};

			public void ApplyTo(TextMesh textMesh)
			{
				textMesh.color = Color;
				textMesh.fontSize = FontSize;
				textMesh.fontStyle = FontStyle;
				textMesh.characterSize = CharacterSize;

				GuiManager gm = GuiManager.Instance;
				Camera camera = gm.GuiCamera;
				// Only x and y are copied from the converted point, so the mesh keeps its own
				// depth.
				Vector3 viewportPosition = camera.ViewportToWorldPoint(ViewportPosition);
				Vector3 p = textMesh.transform.position;
				p.x = viewportPosition.x;
				p.y = viewportPosition.y;
				textMesh.transform.position = p;
			}
		}

		/// <summary>
		/// Maps each text mesh to its running fade so that it can be stopped.
		/// </summary>
		private Dictionary<TextMesh, IEnumerator> routinesByTextMesh;

		private void Awake()
		{
			routinesByTextMesh = new Dictionary<TextMesh, IEnumerator> ();
		}

		public void ShowMessage(string text)
		{
			// Default timing: 0.3 s fade-in, 2 s hold, 1 s fade-out.
			ShowMessage (text, .3f, 2f, 1f);
		}

		public void ShowMessage(string text, float fadeInTime, float stayTime, float fadeOutTime)
		{
			ShowMessage (text, fadeInTime, stayTime, fadeOutTime, FontProperties.Default);
		}

		public void ShowMessage(string text, float fadeInTime, float stayTime, float fadeOutTime, FontProperties fontProperties)
		{
			TextMedium.text = text;
			fontProperties.ApplyTo(TextMedium);
			StartAlphaChange(TextMedium, fadeInTime, stayTime, fadeOutTime);
		}

		public void StartAlphaChange(TextMesh tm, float fadeInTime, float stayTime, float fadeOutTime)
		{
			// A new message on the same text mesh cancels the running fade, and every message
			// starts from fully transparent.
			if (routinesByTextMesh.ContainsKey (tm)) 
			{
				// Stop any running coroutine targeting the textmesh
				IEnumerator previous = routinesByTextMesh[tm];
				StopCoroutine(previous);
			}

			// Fade immediately
			SetAlpha(tm, 0);

			IEnumerator coroutine = UpdateAlpha(tm, fadeInTime, stayTime, fadeOutTime);
			StartCoroutine(coroutine);
			routinesByTextMesh[tm] = coroutine;
		}

		private IEnumerator UpdateAlpha(TextMesh tm, float fadeInTime, float stayTime, float fadeOutTime)
		{
			float curTime = 0f;
			// The first pass sets alpha 0 because curTime starts at 0. The clamp lands exactly on
			// 1 once curTime reaches fadeInTime, e.g. about 18 frames for 0.3 s at 60 fps.
			while (tm.color.a != 1f) 
			{
				SetAlpha(tm, Mathf.Clamp(curTime / fadeInTime, 0, 1));
				curTime += Time.deltaTime;
				
				yield return null;
			}
			
			// WaitForSeconds counts scaled game time.
			yield return new WaitForSeconds(stayTime);
			
			curTime = 0;
			while (tm.color.a != 0f) 
			{
				SetAlpha(tm, 1 - Mathf.Clamp(curTime / fadeOutTime, 0, 1));
				curTime += Time.deltaTime;

				yield return null;
			}
			
			// The entry is removed only when a fade finishes; a stopped fade's entry is
			// overwritten by the next start.
			routinesByTextMesh.Remove(tm);
		}

		private void SetAlpha(TextMesh target, float alpha)
		{
			Color c = target.color;
			c.a = alpha;
			target.color = c;
		}

		private void OnEnable()
		{
			// Hides the text whenever the part is enabled, until a message fades it in.
			SetAlpha(TextMedium, 0);
		}
	}
}
