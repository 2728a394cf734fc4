/*
 * Loads named sprite animations from XML and picks the frame to show at a given time. Each Frame
 * element must name an atlas element that exists. The animation's Duration is clamped and its
 * reciprocal kept, and a time is mapped onto the frame list by wrapping it into one cycle.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FSpriteAnimFrame {
	public FAtlasElement Element;

	public FSpriteAnimFrame() {
	}
	
	public bool LoadXml(XmlElement xmlRoot) {
		string elementName = xmlRoot.GetAttribute("Element");

		if(string.IsNullOrEmpty(elementName)) {
			return false;
		}

		// Try to get the element. If it's not found, fail the load
		Element = Futile.AtlasManager.GetElementWithName(elementName, true);

		if(Element == null) return false;

		return true;
	}
}

public class FSpriteAnim {
	public string Name;
	public List<FSpriteAnimFrame> Frames = new List<FSpriteAnimFrame>();

	protected float mDuration;
	protected float mRecipDuration;
	public FSpriteAnim() {}

	public float Duration
	{
		get => this.mDuration;
		set
		{
			// The 0.01 floor keeps the reciprocal finite when the duration is 0 or negative.
			this.mDuration = Mathf.Max(value, 0.01f);
			this.mRecipDuration = 1f / this.mDuration;
		}
	}

	public float RecipDuration
	{
		get => this.mRecipDuration;
	}

	public bool LoadXml(XmlElement xmlRoot) {
		Name = xmlRoot.GetAttribute("Name");
		if(string.IsNullOrEmpty(Name)) {
			return false;
		}
		
		if(!xmlRoot.GetAttrib("Duration", ref mDuration)) {
			return false;
		}

		// GetAttrib wrote the raw field directly, so assigning it again through the property
		// applies the clamp and sets mRecipDuration.
		Duration = mDuration;

		bool success = true;

		foreach(XmlNode node in xmlRoot.ChildNodes) {
			if(node.NodeType != XmlNodeType.Element) continue;
			if(node.Name == "Frame") {
				FSpriteAnimFrame anim = new FSpriteAnimFrame();
				
				bool newSuccess = anim.LoadXml(node as XmlElement);
				if(newSuccess) {
					Frames.Add(anim);
				} else {
					// A bad frame is skipped and marks the load as failed, but the remaining
					// frames still load.
					success = false;
				}
			}
		}

		return success;
	}

    public float GetWrappedTime(float unwrappedTime) {
		// C# % keeps the sign of the dividend, so 2.5 with Duration 1 gives 0.5.
		return unwrappedTime % this.Duration;
    }

	public int GetFrameIndexForWrappedTime(float wrappedTime) {
		// Each frame gets an equal share of the cycle. For example, with Duration 1 and
		// 5 frames, time 0.5 gives 0.5 * 5 = 2.5, so frame 2.
		return Mathf.Min(Mathf.FloorToInt(wrappedTime * this.mRecipDuration * this.Frames.Count), this.Frames.Count - 1);
	}

	public FSpriteAnimFrame GetFrameForTime(float t) {
		int frameIndex = this.GetFrameIndexForWrappedTime(this.GetWrappedTime(t));
		return this.Frames[frameIndex];
	}
}
