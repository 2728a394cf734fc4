/*
 * A static factory and shared style values for standard UI buttons. AllocateStandardButton builds
 * an FUIButtonSelection with the shared background as both its focus and non-focus sprite, a
 * colour from FColorNames, an optional release handler, a focus flag and a localized label.
 * AllocateToggleButton builds an FUIToggleButtonSelection with on/off foreground sprites, the
 * caller's text size and offset, and an initial checked state. Both fall back to the string id
 * when no localized string is found.
 */
using System;
using UnityEngine;

namespace FUI
{
	static class Buttons
	{
		private const string cButtonFont = "DefaultStyle";
		private const float cButtonPointSize = 36.0f;
		
		private const float cBackButtonSize = 96.0f;
		
		private const string cButtonBackgroundTexture = "Button002.png";
		/// <summary>
		/// Same texture as the normal background, so focused and unfocused buttons use identical
		/// background sprites.
		/// </summary>
		private const string cButtonBackgroundTextureHighlight = "Button002.png";
		
		public static Vector2 BackButtonOffset
		{
			// A new vector is built on each access.
			get { return new Vector2(16.0f, -18.0f); }
		}
		
		public static Vector2 BackButtonSize
		{
			get { return new Vector2(cBackButtonSize, cBackButtonSize); }
		}

		public static string ButtonFont
		{
			get { return cButtonFont; }
		}

		public static float ButtonPointSize
		{
			get { return cButtonPointSize; }
		}

		public static string ButtonBackgroundTexture
		{
			get { return cButtonBackgroundTexture; }
		}
		
		public static string ButtonBackgroundTextureHighlight
		{
			get { return cButtonBackgroundTextureHighlight; }
		}
		
		/// <summary>
		/// The short form passes no tab, escape or enter handlers and leaves the button
		/// unfocusable.
		/// </summary>
		public static FUIButtonSelection AllocateStandardButton(string name, string stringID, Action<FUIButton> onRelease)
		{
			return AllocateStandardButton(name, stringID, onRelease, null, null, null, false);
		}

		public static FUIButtonSelection AllocateStandardButton(string name, string stringID, Action<FUIButton> onRelease, Action<FNode, string, bool> onTab,
			Action<FNode, string> onEscape, Action<FNode, string> onEnter, bool wantsFocus)
		{
			FUIButtonSelection button = new FUIButtonSelection(name);
			button.SetBackground(ButtonBackgroundTexture);
			button.FocusBackgroundSprite = ButtonBackgroundTextureHighlight;
			button.NonFocusBackgroundSprite = ButtonBackgroundTexture;
			button.SetForegroundColor(FColorNames.Get("UI.TextColor.ButtonBase"));
			
			if (onRelease != null)
			{
				button.AddHandleRelease(onRelease);
			}
			
			button.WantsFocus = wantsFocus;
			
			// fall back to the string id if no localized string exists
			string text = FLoc.GetString(stringID, true);
			text = string.IsNullOrEmpty(text) ? stringID : text;
			button.SetText(text, ButtonFont, ButtonPointSize, 8);
			
			return button;
		}

		public static FUIToggleButtonSelection AllocateToggleButton(string stringId, bool initialValue, float textPointSize, float textWidth, float textOffset, Action<FUIButton> handler,
		                                                         bool debugMe = false)
		{
			FUIToggleButtonSelection button = new FUIToggleButtonSelection("Button_" + stringId);
			button.SetDebugMeRecursive(debugMe);
			button.SetForeground("ButtonOn.png");
			button.SetForegroundUnchecked("ButtonOff.png");
			button.AddHandleRelease(handler);
			
			// An empty or null lookup result falls back to the raw id, so the button always gets
			// some label.
			string text = FLoc.GetString(stringId, false);
			text = string.IsNullOrEmpty(text) ? stringId : text;
			button.SetText(text, cButtonFont, textPointSize, textWidth, true, textOffset);
			button.Checked = initialValue;

			return button;
		}

		/// <summary>
		/// Values start at 1 so 0 can mean no colour; green is 2 and red is 3.
		/// </summary>
		public enum StandardButtonBackgroundColor
		{
			// 0 is none
			cBlue = 1,
			cGreen,
			cRed,
		}
	}
}
