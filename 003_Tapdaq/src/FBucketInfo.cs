using UnityEngine;

 using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class FBucketInfo
{
	public List<float> Thresholds = new List<float>();
	
	public bool LoadXml(XmlElement root)
	{
		foreach (XmlNode n in root.ChildNodes)
		{
			if (n.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			XmlElement e = n as XmlElement;
			if (e == null)
			{
				continue;
			}
			
			if (e.Name == "Threshold")
			{
				float f;
				string val = e.GetAttribute("Value");
				if (!float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
				{
					Debug.LogError("invalid bucket threshold value");
					continue;
				}
				Thresholds.Add(f);
			}
			else if (e.Name == "Thresholds")
			{
				// get the start
				float start;
				if (!float.TryParse(e.GetAttribute("Start"), NumberStyles.Float, CultureInfo.InvariantCulture, out start))
				{
					continue;
				}
				
				// get the end
				float end;
				if (!float.TryParse(e.GetAttribute("End"), NumberStyles.Float, CultureInfo.InvariantCulture, out end))
				{
					continue;
				}

				// get the step
				float step;
				if (!float.TryParse(e.GetAttribute("Increment"), NumberStyles.Float, CultureInfo.InvariantCulture, out step))
				{
					continue;
				}
				
				// do the conversion
				for (float i = start; i <= end; i += step)
				{
					Thresholds.Add(i);
				}
			}
		}

		if (Thresholds.Count > 0)
		{
			Thresholds.Sort();
			return true;
		}
		return false;
	}
	
	// return the index of the first threshold in the list that is greater than the val
	// returned the index of count if none were
	public int IndexOfFirstAbove(float val)
	{
		int count = Thresholds.Count;
		for (int i = 0; i < count - 1; i++)
		{
			if (val < Thresholds[i])
			{
				return i;
			}
		}
		
		// the above loop went up until the second to last one, so here check the last one quick
		// this lets us make it a <= to be inclusive of the end point
		if (val <= Thresholds[count - 1])
		{
			return count - 1;
		}

		// only here if it was over all of them
		return count;
	}
	
	// convert a raw value to a bucket, the string of this is the value (ie 5), this is then checked against all the values in the thresholds (ie 10, 20, 30) and assigned to the appropriate bucket
	// (ie "< 10" or 10-20)
	public string Bucket(float val)
	{
		int firstAbove = IndexOfFirstAbove(val);
		// if its the first one, just say under it
		if (firstAbove == 0)
		{
			return "< " + Thresholds[0].ToString();
		}
		// if its bigger than all of them, say so
		if (firstAbove >= Thresholds.Count)
		{
			return "> " + Thresholds[Thresholds.Count - 1].ToString();
		}
		
		// otherwise its in between, so the bucket is between the previous threshold and the next one
		return Thresholds[firstAbove - 1].ToString() + "-" + Thresholds[firstAbove].ToString();
	}
}
