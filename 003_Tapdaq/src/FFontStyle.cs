using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FFontStyle {
	public class FFontEntry {
		public string Name;
		public int PointSize;
		public float FontResourceScaleInverse;

		public FFontEntry(string name, int pointSize, float fontResourceScaleInverse) {
			Name = name;
			PointSize = pointSize;
			FontResourceScaleInverse = fontResourceScaleInverse;
		}
	}

	protected float mSmallestPointSize = float.MaxValue;				//The smallest size that this styling is intended for

	protected List<FFontEntry> mFontEntries = new List<FFontEntry>();

	public FFontStyle() {

	}

	public string Name {
		get;
		set;
	}

	public float SmallestPointSize {
		get {
			return mSmallestPointSize;
		}
	}

	/// <summary>
	/// Fills the style information
	/// </summary>
	/// <param name="root">Root.</param>
	public bool LoadXML(XmlElement root)
    {
        if (root == null) {
            return false;
        }
        Name = root.GetAttrib("Name");

		foreach (XmlNode xmlNode in root.ChildNodes) {
			if (xmlNode.NodeType == XmlNodeType.Element) {
				XmlElement childElement = xmlNode as XmlElement;
				if (childElement.Name == "Font") {
					string name = childElement.GetAttrib("SpriteData");
					int pointSize = childElement.GetAttrib("PointSize", -1);
					
					FFont font = Futile.AtlasManager.GetOrLoadFontWithNameSize(name, pointSize);
					if (font != null) {
						float fontResourceScaleInverse = (float)pointSize / font.PointSize;
						FFontEntry entry = new FFontEntry(name, pointSize, fontResourceScaleInverse);
						
						mFontEntries.Add(entry);	
					}
				}
			}
		}

		foreach (XmlNode xmlNode in root.ChildNodes) {
			if (xmlNode.NodeType == XmlNodeType.Element) {
				XmlElement childElement = xmlNode as XmlElement;
				if (childElement.Name == "DynamicFont") {
					LoadDynamicFontFromData(childElement);
				}
			}
		}

		mFontEntries.Sort(delegate(FFontEntry a, FFontEntry b) {
			return a.PointSize > b.PointSize ? -1 : (a.PointSize < b.PointSize ? 1 : 0);
		});
		mSmallestPointSize = GetSmallestPointSize();
        return true;
	}

	private void LoadDynamicFontFromData(XmlElement childElement) {
		Vector4 black = new Vector4(0, 0, 0, 1);

		string fontFile = childElement.GetAttrib("FontFile");
		if (fontFile == null) {
			return;
		}

		string shader = childElement.GetAttrib("Shader", "Plain");
		FShader fontShader = FShader.ParseFontShader(shader);

		float lineHeightOffset = childElement.GetAttrib("LineHeightOffset", 0f);

		Vector4 offsetAdjustment = childElement.GetAttrib("OffsetAdjustment", new Vector4(0, 0, 1, 1));

		float defaultSpacingScale = 1f;
		float spacingScale = childElement.GetAttrib("SpacingScale", defaultSpacingScale);

		Vector4 shadowColor = childElement.GetAttrib("ShadowColor", black);

		Vector4 defaultColor = new Vector4(0, 0, 0, 1);
		Vector4 outlineColor = childElement.GetAttrib("OutlineColor", defaultColor);

		float defaultOutlineScale = 1f;
		float outlineScale = childElement.GetAttrib("OutlineScale", defaultOutlineScale);

		float scaleHack = childElement.GetAttrib("ScaleHack", 1f);

		//Parse valid sizes
		string validSizesString = childElement.GetAttrib("ValidSizes", string.Empty);
		string[] sizesString = validSizesString.Split(',');

		List<int> loadSizes = new List<int>();

		for (int n = 0; n < sizesString.Length; n++) {
			int validSize;

			if (int.TryParse(sizesString[n], out validSize)) {
				loadSizes.Add(validSize);
			}
		}
		loadSizes.Sort();

		//First we load the Point Size Data, which provides a list of non-standard font sizes and their characteristics
		List<FFont.PointSizeData> pointSizeData = new List<FFont.PointSizeData>();
		foreach (XmlNode xmlNode in childElement.ChildNodes) {
			if (xmlNode.NodeType == XmlNodeType.Element) {
				XmlElement pointSizeChildElement = xmlNode as XmlElement;
				if (pointSizeChildElement.Name == "PointSizeData") {
					int pointSize = pointSizeChildElement.GetAttrib("PointSize", -1);
					if (pointSize <= 0) {
						Debug.LogError("PointSizeData entry in Fonts.xml must have a point size specified: " + Name);
						continue;
					}

					FFont.PointSizeData newEntry = new FFont.PointSizeData();
					newEntry.PointSize = pointSize;

					float manualLineHeight = pointSizeChildElement.GetAttrib("ManualLineHeight", 0);
					newEntry.ManualLineHeight = manualLineHeight;

					Vector4 visualOffset = new Vector4(0, 0, 1, 1);
					newEntry.HasVisualOffset = pointSizeChildElement.HasAttribute("VisualOffset");
					if (newEntry.HasVisualOffset) {
						visualOffset = pointSizeChildElement.GetAttrib("VisualOffset", visualOffset);
					}
					newEntry.VisualOffset = visualOffset;

					Vector3 typesettingOffset = new Vector3(0, 0, 0);
					newEntry.HasTypesettingOffset = pointSizeChildElement.HasAttribute("TypesettingOffset");
					if (newEntry.HasTypesettingOffset) {
						typesettingOffset = pointSizeChildElement.GetAttrib("TypesettingOffset", typesettingOffset);
					}
					newEntry.TypesettingOffset = typesettingOffset;

					pointSizeData.Add(newEntry);

					if (!loadSizes.Contains(pointSize)) {
						loadSizes.Add(pointSize);
					}
				}
			}
		}

		loadSizes.Sort();

		pointSizeData.Sort(delegate(FFont.PointSizeData a, FFont.PointSizeData b) { return a.PointSize - b.PointSize; });

		FFont.LoadDynamicFont("Dynamic_" + Name, fontShader, fontFile, lineHeightOffset, offsetAdjustment, spacingScale, shadowColor, outlineColor, outlineScale, scaleHack, pointSizeData, loadSizes.ToArray());
	}

	public FFont GetFontBySize(int pointSize, out float fontResourceScaleInverse) {
		fontResourceScaleInverse = 1f;

		bool isSmallest = false;
		for (int n = 0; n < mFontEntries.Count; n++) {
			if (n == mFontEntries.Count - 1) {
				isSmallest = true;
			}

			if (isSmallest || mFontEntries[n].PointSize <= pointSize) {
				fontResourceScaleInverse = mFontEntries[n].FontResourceScaleInverse;
				return Futile.AtlasManager.GetFontWithName(mFontEntries[n].Name);
			}
		}

		return null;
	}

	protected float GetSmallestPointSize() {
		float smallest = float.MaxValue;
		for (int n = 0; n < mFontEntries.Count; n++) {
			if (mFontEntries[n].PointSize < smallest) {
				smallest = mFontEntries[n].PointSize;
			}
		}
		return smallest;
	}

	public int GetNextLargerPointSize(int startPointSize) {
		if (mFontEntries.Count <= 0) {
			return -1;
		}

		// mFontEntries is sorted largest first.
		for (int n = 1; n < mFontEntries.Count; n++) {
			if (mFontEntries[n].PointSize <= startPointSize) {
				return mFontEntries[n - 1].PointSize;
			}
		}

		// If every size is larger, return the smallest size you have.
		return mFontEntries[mFontEntries.Count - 1].PointSize;
	}

	public int GetNextSmallerPointSize(int startPointSize) {
		if (mFontEntries.Count <= 0) {
			return -1;
		}

		// mFontEntries is sorted largest first.
		for (int n = mFontEntries.Count - 2; n >= 0; n--) {
			if (mFontEntries[n].PointSize >= startPointSize) {
				return mFontEntries[n + 1].PointSize;
			}
		}
		// If every size is smaller, return the largest size you have.
		return mFontEntries[0].PointSize;
	}

	public List<int> GetAvailableSizes() {
		List<int> availableSizes = new List<int>();
		for (int n = 0; n < mFontEntries.Count; n++) {
			availableSizes.Add(mFontEntries[n].PointSize);
		}
		return availableSizes;
	}
}
