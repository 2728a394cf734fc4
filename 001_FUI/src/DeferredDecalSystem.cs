/*
 * Lazily created singleton that keeps one set of decals per Decal.Kind; a set exists for every
 * enum value from first access, so indexing by kind never misses.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class DeferredDecalSystem {
	private static DeferredDecalSystem m_Instance;

	internal Dictionary<Decal.Kind, HashSet<Decal>>	mDecalLists = new Dictionary<Decal.Kind, HashSet<Decal>>{ };

	public static DeferredDecalSystem instance { 
		get {
			if (m_Instance == null) {
				m_Instance = new DeferredDecalSystem();
				foreach(Decal.Kind kind in Enum.GetValues(typeof(Decal.Kind))) {
					m_Instance.mDecalLists[kind] = new HashSet<Decal>();
				}
			}
			return m_Instance;
		}
	}

	public void AddDecal(Decal d) {
		// Removing from every set first keeps a decal whose kind changed only in the set for its
		// current kind.
		RemoveDecal(d);
		this.mDecalLists[d.m_Kind].Add(d);
	}

	public void RemoveDecal(Decal d) {
		foreach(HashSet<Decal> decalList in mDecalLists.Values) {
			decalList.Remove(d);
		}
	}
}
