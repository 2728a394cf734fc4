/*
 * A run of letter quads that share one atlas, color and shader. Init overwrites all three so a
 * pooled group can be reused, and CalculateVectors applies the same offset to every quad.
 */
using System.Collections.Generic;
using UnityEngine;

public class FLetterQuadGroup {
	public FAtlas Atlas;
	public Color32 Color = UnityEngine.Color.white;
	public FShader Shader;

	public List<FLetterQuad> Quads = new List<FLetterQuad>();

	public FLetterQuadGroup() {}
	
	public void Init(FAtlas atlas, Color32 color, FShader shader) {
		this.Atlas = atlas;
		this.Color = color;
		this.Shader = shader;
	}

	public void CalculateVectors(float offsetX, float offsetY, float textScale) {
		if(Quads == null) return;
		for(int i = 0; i<Quads.Count; i++) {
			FLetterQuad quad = Quads[i];
			// Null entries are skipped.
			if(quad == null) continue;
			this.Quads[i].CalculateVectors(offsetX, offsetY, textScale);
		}
	}
}
