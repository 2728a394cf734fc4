/*
 * Reads an XML file whose child elements are each one animation, and stores them by name. When a
 * name repeats, the first one loaded is kept. A failed animation marks the whole load as failed,
 * but loading carries on.
 */
using System.Collections.Generic;
using System.Xml;

public class FSpriteAnimManager {
	public Dictionary<string, FSpriteAnim> Anims = new Dictionary<string, FSpriteAnim>();

	public FSpriteAnimManager() {}

	public bool LoadAnimFile(string animFileName) {
		XmlElement root = FUtil.LoadXmlAsset(animFileName);
		
		if(root == null) return false;

		return LoadXml(root);
	}

	public bool LoadXml(XmlElement root) {
		bool success = true;
		foreach(XmlNode node in root.ChildNodes) {
			if(node.NodeType != XmlNodeType.Element) continue;
			FSpriteAnim animation = new FSpriteAnim();
			
			bool newSuccess = animation.LoadXml(node as XmlElement);
			if(newSuccess) {
				// A duplicate name is skipped without affecting success.
				if(Anims.ContainsKey(animation.Name)) continue; 
				Anims.Add(animation.Name, animation);
			} else {
				success = false;
			}
		}

		return success;
	}

	public FSpriteAnim GetAnim(string name) {
		FSpriteAnim anim = null;
		if(Anims.TryGetValue(name, out anim)) {
			return anim;
		}

		return null;
	}
}
