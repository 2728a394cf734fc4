/*
 * One line of laid-out text, split into groups of quads. A new group starts whenever the atlas,
 * color or shader differs from the last group's. Quads can be trimmed from the end of the line,
 * and ReleaseData returns every quad, group and the line itself to the shared pools.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FLetterQuadLine {
	public Rect Bounds;

	public List<FLetterQuadGroup> LetterQuadGroups = new List<FLetterQuadGroup>();

	public FLetterQuadLine() {}
	
	public bool HasAnyCharacters {
		// Only the first group is checked.
		get => this.LetterQuadGroups.Count > 0 && this.LetterQuadGroups[0].Quads.Count > 0;
	}

	public int GetTotalQuadCount() {
		int count = 0;
		for(int i=0; i<LetterQuadGroups.Count; i++) {
			count += LetterQuadGroups[i].Quads.Count;
		}
		return count;
	}

	public bool DoesMatchCurrent(FAtlas atlas, Color32 color, FShader shader) {
		int groupCount = this.LetterQuadGroups.Count;
		
		int indexOfCurrentGroup = groupCount - 1;
		
		if(indexOfCurrentGroup < 0) return false;
		
		FLetterQuadGroup group = this.LetterQuadGroups[indexOfCurrentGroup];
		
		// Atlas and shader are compared by reference, and the color channel by channel.
		if(group.Atlas != atlas) return false;
		if(group.Shader != shader) return false;
		
		Color32 groupColor = group.Color;
		
		if(groupColor.r != color.r || groupColor.g != color.g || groupColor.b != color.b || groupColor.a != color.a) return false;
		
		return true;
	}
	
	public FLetterQuadGroup GetOrCreateGroup(FAtlas atlas, Color32 color, FShader shader) {
		// Only the last group is reused, so red, blue, red text gives three groups rather than
		// two.
		if(this.DoesMatchCurrent(atlas, color, shader)) {
			return LetterQuadGroups[this.LetterQuadGroups.Count - 1];
		} else {
			FLetterQuadGroup newGroup = FTextBuilderPools.FLetterQuadGroupPool.Get();
			newGroup.Init(atlas, color, shader);
			this.LetterQuadGroups.Add(newGroup);
			return newGroup;
		}
	}

	public void AddLetterQuad(FAtlas atlas, Color32 color, FShader shader, FLetterQuad quad) {	
		if(quad == null) return;
		FLetterQuadGroup group = this.GetOrCreateGroup(atlas, color, shader);
		
		group.Quads.Add(quad);
	}
	
	/// <summary>
	/// Removes up to count quads from the end, crossing group boundaries and dropping emptied
	/// groups. It returns the rect.xMax of the earliest quad removed. For example, with groups of 3
	/// and 2 quads and count 4, it takes 2 from the last group, then 2 from the earlier one, and
	/// returns that group's quad[1] xMax. It returns 0 when nothing can be removed.
	/// </summary>
	public float RemoveLast(int count) {
		if(count < 1 || LetterQuadGroups.Count <= 0) {
			return 0f;
		}

		float xMax = 0f;

		while(LetterQuadGroups.Count > 0 && count > 0) {
			FLetterQuadGroup group = LetterQuadGroups[LetterQuadGroups.Count - 1];
			
			int groupQuadCount = group.Quads.Count;
			
			int removeCount = count;
			
			if(removeCount > groupQuadCount) removeCount = groupQuadCount;
			
			xMax = group.Quads[group.Quads.Count - removeCount].rect.xMax;

			group.Quads.RemoveRange(group.Quads.Count - removeCount, removeCount);
			
			count -= removeCount;
			
			if(group.Quads.Count <= 0) //remove the Group!
			{
				LetterQuadGroups.RemoveAt(LetterQuadGroups.Count - 1);
			}		
		}

		return xMax;
	}

	public void CalculateVectors(float offsetX, float offsetY, float textScale) {
		for(int i = 0; i<LetterQuadGroups.Count; i++) {
			LetterQuadGroups[i].CalculateVectors(offsetX, offsetY, textScale);
		}
	}

	public void ReleaseData(bool isDynamic) {
		// With pooling off, nothing is cleared or freed.
		if(!FConfigCore.PoolFLetterQuad) return;

		if(!isDynamic) {
			for(int g = 0; g<LetterQuadGroups.Count; g++) {
				FLetterQuadGroup group = LetterQuadGroups[g];
				for(int i = 0; i<group.Quads.Count; i++) {
					FLetterQuad letter = group.Quads[i];
					if(letter == null) continue;
					letter.charInfo = null; // We need to throw this away so that the font's character list doesn't memory-leak for dynamic assets
				}
			}
		}

		for(int g = 0; g<LetterQuadGroups.Count; g++) {
			FLetterQuadGroup group = LetterQuadGroups[g];
			for(int i = 0; i<group.Quads.Count; i++) {
				FLetterQuad letter = group.Quads[i];
				if(letter == null) continue;
				letter.ResetDefaults();
				FTextBuilderPools.FLetterQuadPool.Free(letter);
			}
			FTextBuilderPools.FLetterQuadGroupPool.Free(group);
			// The group's list is emptied so it holds no quads that were handed back to the pool.
			group.Quads.Clear();
		}
		this.LetterQuadGroups.Clear();
		
		// Free this line
		FTextBuilderPools.FLetterQuadLinePool.Free(this);
	}
}
