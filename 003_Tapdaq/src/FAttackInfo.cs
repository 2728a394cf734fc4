/*
 * Holds impact-effect names and a ragdoll facing flag for an attack, read from and written to XML
 * attributes and to savegames. SaveInternal and LoadInternal must keep the same field order.
 */
using UnityEngine;
using System.Xml ;

[SaveVersion(0)]
public class FAttackInfo  : ISaveRef
{
	public string DeathRagdollImpactFX;
	public bool RagdollUseAnimatedFacing = false ;

	public string ImpactFX ;

	public static FAttackInfo CreateFromXml(XmlElement root)
	{		
		var result = new FAttackInfo();
		result.LoadXml(root);		
		return result;
	}

	public void LoadXml(XmlElement root)
	{ 	
		// Each attribute falls back to the field's current value when it is missing, so LoadXml on
		// an existing object only overrides what the XML sets.
		DeathRagdollImpactFX = root.GetAttrib("DeathRagdollImpactFX",DeathRagdollImpactFX);
        RagdollUseAnimatedFacing = root.GetAttrib("RagdollUseAnimatedFacing", RagdollUseAnimatedFacing);
		ImpactFX = root.GetAttrib("ImpactFX", ImpactFX);
	}

	public void ToXml(XmlElement root)
	{	
		root.AddAttribute("DeathRagdollImpactFX",DeathRagdollImpactFX);
        root.AddAttribute("RagdollUseAnimatedFacing",RagdollUseAnimatedFacing);
		root.AddAttribute("ImpactFX",ImpactFX);
	}
	
	public FAttackInfo DeepCopy()
	{
        var result = new FAttackInfo();
        result.DeathRagdollImpactFX = DeathRagdollImpactFX;
        result.RagdollUseAnimatedFacing = RagdollUseAnimatedFacing;
		result.ImpactFX = ImpactFX;
		return result;
	}
	 
	public void SaveInternal(FSavegameWriter writer)
	{
        writer.WriteNullableString(DeathRagdollImpactFX);
        writer.Write(RagdollUseAnimatedFacing);
        writer.WriteNullableString(ImpactFX);
	}

	public void LoadInternal(FSavegameReader reader)
	{
        DeathRagdollImpactFX = reader.ReadNullableString();
        RagdollUseAnimatedFacing = reader.ReadBool();
        ImpactFX = reader.ReadNullableString();
	}
}
