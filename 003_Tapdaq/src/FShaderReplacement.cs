/*
 * Maps opaque shaders to transparent counterparts so objects and materials can be switched to
 * alpha blending. A static constructor resolves the name pairs with Shader.Find once. The
 * extension methods look up each material's shader and swap in the alpha shader. For the listed
 * Standard shaders, which map to themselves, they also set blend state, depth writes, keywords and
 * render queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FShaderReplacementManager
{
    /// <summary>
    /// Holds only pairs whose shaders were both found; a pair missing either shader is left out.
    /// </summary>
    protected static Dictionary<Shader, Shader> mOpaqueToAlphaShaders = new Dictionary<Shader, Shader>();

    // pairs of [opaque, alpha] shader names
    protected static string[,] cShaderOpaqueToAlphaNames =
    {
        { "DordeLin/BXP3DUnlit", "DordeLin/BXP3DUnlitTransparent" },
        { "DordeLin/BXP3DUnlitColorXformSoftLight", "DordeLin/BXP3DUnlitColorXformSoftLightTransparent" },
        { "DordeLin/BXP3DDiffuse", "DordeLin/BXP3DDiffuseTransparent" },
        { "DordeLin/BXP3DDiffuseColorXform", "DordeLin/BXP3DDiffuseColorXformTransparent" },
        { "Mobile/BRDFLit", "Mobile/BRDFLit_Alpha" },
        { "Mobile/BRDFLit_ColorXform", "Mobile/BRDFLit_ColorXform_Alpha" },
        { "Mobile/BRDFLit_ColorXformSoftLight", "Mobile/BRDFLit_ColorXformSoftLight_Alpha" },
        {"Diffuse", "Transparent/Diffuse" },
        { "DordeLin/BumpSpecXform", "DordeLin/BumpSpecXformTransparent" },
		{ "DordeLin/BumpSpecXformVertexColor", "DordeLin/BumpSpecXformVertexColorTransparent" },
        { "DordeLin/BumpSpec", "DordeLin/BumpSpecTransparent" },
        { "Standard", "Standard" },
        { "Standard (Specular setup)", "Standard (Specular setup)" },
    };

	/// <summary>
	/// These shaders keep the same shader in the swap, so their material state must be changed
	/// instead.
	/// </summary>
	protected static string[] cStandardShaderFixupNames =
	{
		"Standard",
		"Standard (Specular setup)",
	};

    protected static HashSet<Shader> cStandardShaderFixups = new HashSet<Shader>();

    static FShaderReplacementManager()
    {
        int pairCount = cShaderOpaqueToAlphaNames.GetLength(0);
        for (int i = 0; i < pairCount; i++)
        {
            Shader opaqueShader = Shader.Find(cShaderOpaqueToAlphaNames[i, 0]);
            if (opaqueShader == null)
            {
                continue;
            }

            Shader alphaShader = Shader.Find(cShaderOpaqueToAlphaNames[i, 1]);
            if (alphaShader == null)
            {
                continue;
            }

            // Add throws on a repeated opaque shader, so each opaque name may appear only once in
            // the table.
            mOpaqueToAlphaShaders.Add(opaqueShader, alphaShader);
		}

		int fixupCount = cStandardShaderFixupNames.GetLength(0);
		for (int i = 0; i < fixupCount; i++)
		{
			Shader obj = Shader.Find(cStandardShaderFixupNames[i]);
			if (obj == null)
			{
				continue;
			}

            cStandardShaderFixups.Add(obj);
        }
    }

    /// <summary>
    /// Returns the mapped shader or null. A Shader object not in the map is looked up again by
    /// name, which matches another instance with the same name at the cost of a Shader.Find call.
    /// </summary>
    public static Shader FindAlphaReplacement(Shader opaqueShader)
    {
        if (opaqueShader == null)
        {
            return (null);
        }

        if (mOpaqueToAlphaShaders.ContainsKey(opaqueShader))
        {
            return (mOpaqueToAlphaShaders[opaqueShader]);
        }

        // Very slow fallback 
        opaqueShader = Shader.Find(opaqueShader.name);
        if (opaqueShader == null)
        {
            return (null);
        }

        if (mOpaqueToAlphaShaders.ContainsKey(opaqueShader))
        {
            return (mOpaqueToAlphaShaders[opaqueShader]);
        }
        return (null);
    }

	/// <summary>
	/// Uses the same two-step lookup as FindAlphaReplacement, against the set of Standard shaders.
	/// </summary>
	public static bool NeedsStandardShaderFixup(Shader opaqueShader)
	{
		if (opaqueShader == null)
		{
			return (false);
		}

		if (cStandardShaderFixups.Contains(opaqueShader))
		{
			return (true);
		}

        // Very slow fallback 
        opaqueShader = Shader.Find(opaqueShader.name);
        if (opaqueShader == null)
        {
            return (false);
        }

        if (cStandardShaderFixups.Contains(opaqueShader))
        {
            return (true);
        }

        return (false);
	}
}

public static class FShaderReplacementExtensions
{
    //-------------------------------------------------------------------------
    public static void SetAlphaShaderRecursive(this GameObject obj)
    {
        // Children are handled first, depth first, then this object's own renderer. An object
        // without a Renderer is skipped, but its children have already been processed.
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            SetAlphaShaderRecursive(child);
        }

        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer == null)
        {
            return;
        }

        // renderer.materials returns per-renderer material instances, and each one is passed with
        // its object to FMaterialCleanupHelper.
        foreach (Material mat in renderer.materials)
        {
            FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mat);

            Shader originalShader = mat.shader;
            if (originalShader != null)
            {
                Shader alphaShader = FShaderReplacementManager.FindAlphaReplacement(originalShader);
                if (alphaShader != null)
                {
                    mat.shader = alphaShader;
                }

				// Need to patch up new Standard shaders to work for alpha
				if (FShaderReplacementManager.NeedsStandardShaderFixup(originalShader))
				{
					// Runs whether or not a replacement shader was found. It sets blending by
					// source alpha, turns depth writes off, turns the alpha-blend keyword on and
					// alpha-test off, and uses the Transparent queue.
					mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
					mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
					mat.SetInt("_ZWrite", 0);
					mat.DisableKeyword("_ALPHATEST_ON");
					mat.EnableKeyword("_ALPHABLEND_ON");
					mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
				}
            }
        }
    }
    //-------------------------------------------------------------------------
    public static Material CreateAlphaReplacement(this Material originalMat)
    {
        // Returns null for null input and the same material when no alpha shader applies;
        // otherwise it returns a new copy using the alpha shader. Callers can compare references
        // to learn whether a copy was made, and the original material is not modified.
        if (originalMat == null)
        {
            return (null);
        }

        Shader originalShader = originalMat.shader;
        if (originalShader == null)
        {
            return (originalMat);
        }

        Shader alphaShader = FShaderReplacementManager.FindAlphaReplacement(originalShader);
        if (alphaShader == null)
        {
            return (originalMat);
        }

        Material replacement = new Material(originalMat);
        replacement.shader = alphaShader; 

		// Need to patch up new Standard shaders to work for alpha
		if (FShaderReplacementManager.NeedsStandardShaderFixup(originalShader))
		{
			// Unlike SetAlphaShaderRecursive, the Standard adjustment here happens only when an
			// alpha shader was found.
			replacement.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
			replacement.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
			replacement.SetInt("_ZWrite", 0);
			replacement.DisableKeyword("_ALPHATEST_ON");
			replacement.EnableKeyword("_ALPHABLEND_ON");
			replacement.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
		}
        
        return (replacement);
    }
    //-------------------------------------------------------------------------
}
