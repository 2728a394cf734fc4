/*
 * Defines the shaders shared by UI sprites and text. Each one is a named entry that wraps either a
 * Unity Shader or a ready-made Material, and gets a unique Index in creation order. The static
 * constructor builds the standard set once, before first use. ParseFontShader maps a font style
 * name onto one of the dynamic font entries.
 */
using System;
using UnityEngine;

public class FShader {
	/// <summary>
	/// Taken from the static counter, so each instance gets the next number, the built-in ones
	/// included.
	/// </summary>
	public int Index;
	public string Name;
	public Shader Shader;
	public Material CustomMaterial;
	public bool UpdateCustomMaterialWithAtlas = false;
	
	public static int NextShaderIndex;

	public static FShader DefaultShader; /* alias for Normal */
	public static FShader Normal;
	public static FShader Additive;

	// BMG Font Effects
	public static FShader DynamicFont;
	public static FShader DynamicFontOutline;
	public static FShader DynamicFontShadow;
	public static FShader DynamicFontOutlineShadow;

	public static FShader DefaultMaskShader;
	
	public FShader(string name, Shader shader) {
		this.Index = NextShaderIndex++;
		this.Name = name;
		this.Shader = shader;
	}
	
	/// <summary>
	/// Entries made this way carry a Material and leave Shader null; the other constructor does the
	/// reverse.
	/// </summary>
	public FShader(string name, Material customMaterial) {
		this.Index = NextShaderIndex++;
		this.Name = name;
		this.CustomMaterial = customMaterial;
	}
	
	static FShader()
	{
		string shaderPrefix = string.Empty;

		Normal = new FShader("Normal", Shader.Find(shaderPrefix + "DordeLin/UI/BXPUIDefault"));
		DefaultShader = Normal;
		
		DefaultMaskShader = new FShader("DefaultMask", Shader.Find(shaderPrefix + "DordeLin/UI/BXPUIDefaultMasked"));

		Additive = new FShader("Additive", Shader.Find(shaderPrefix + "DordeLin/UI/BXPUIAdditive"));

		// BMG
		DynamicFont = new FShader("DynamicFont", Shader.Find(shaderPrefix + "DordeLin/IXTENORDynamicFont4"));
		DynamicFontShadow = new FShader("DynamicFontShadow", Shader.Find(shaderPrefix + "DordeLin/IXTENORDynamicFontShadow4"));

		// The outline entry gets its own Material so the _OutlineParams set here apply only to it.
		// The UpdateCustomMaterialWithAtlas flag marks that material for updating with the atlas.
		Material mat = new Material(Shader.Find(shaderPrefix + "DordeLin/IXTENORDynamicFontOutlineVertShadow"));
		mat.SetVector("_OutlineParams", new Vector4(2f, 2f, 2f, 0.7f));
		DynamicFontOutline = new FShader("DynamicFontOutline", mat);
		DynamicFontOutline.UpdateCustomMaterialWithAtlas = true;
		DynamicFontOutlineShadow = new FShader("DynamicFontOutlineShadow", Shader.Find(shaderPrefix + "DordeLin/IXTENORDynamicFontOutlineVertShadow"));

		Material mat2 = new Material(Shader.Find(shaderPrefix + "DordeLin/IXTENORDynamicFontOutlineVertShadow"));
		mat2.SetVector("_OutlineParams", new Vector4(1.5f, 3.5f, 6f, 0.7f));
		DynamicFontOutlineShadow = new FShader("DynamicFontOutlineShadow", mat2);
		DynamicFontOutlineShadow.UpdateCustomMaterialWithAtlas = true;
	}
	
	public static FShader ParseFontShader(string name) {
		// "DynamicFont" is removed before "Dynamic", so no "Font" is left behind. For example,
		// "DynamicFontOutline" becomes "outline" and "DynamicShadow" becomes "shadow". Replace is
		// case-sensitive, so a lowercase prefix isn't stripped.
		name = name.Replace("DynamicFont", string.Empty);
		name = name.Replace("Dynamic", string.Empty);
		name = name.ToLower();
		
		if (name == "outlineshadow") return DynamicFontOutlineShadow;
		else if (name == "outline") return DynamicFontOutline;
		else if (name == "shadow") return DynamicFontShadow;
		else if (name == "plain") return DynamicFont;
		
		// Any unrecognized or empty name falls back to the plain dynamic font.
		return DynamicFont;
	}
}
