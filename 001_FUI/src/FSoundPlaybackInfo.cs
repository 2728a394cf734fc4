/*
 * Holds the volume and pitch ranges and the 3D attenuation settings read from a sound set or entry
 * element, and turns them into a random value scaled by the caller's volume or pitch. FSoundSet
 * and FSoundSetEntry each own one, so a played clip's volume and pitch are randomized and
 * multiplied twice on the way down.
 */
using System.Xml;


public class FSoundPlaybackInfo
{
    public float MinVolume              = 1.0f;
    public float MaxVolume              = 1.0f;
    public float MinPitch               = 1.0f;
    public float MaxPitch               = 1.0f;
    public float MinAttenuateDistance   = 1.0f;
    public float MaxAttenuateDistance   = 1.5f;
    public bool  InWorld                = true;

    public FSoundPlaybackInfo()
    {
    }

    public void LoadXml(XmlElement xmlRoot)
    {
        // to support the legacy single value version
        float volume;
        // A single Volume sets both ends of the range, and explicit MinVolume or MaxVolume
        // attributes then override either end.
        if (FParse.TryParseFloat(xmlRoot.GetAttribute("Volume"), out volume)) 
        {
            MinVolume = volume;
            MaxVolume = volume;
        }

        MinVolume = xmlRoot.GetAttrib("MinVolume", MinVolume);
        MaxVolume = xmlRoot.GetAttrib("MaxVolume", MaxVolume);
        // The ends are swapped if they are inverted; for example Volume="0.8" with MaxVolume="0.5"
        // becomes the range 0.5 to 0.8.
        if (MinVolume > MaxVolume)
        {
            FCoreUtil.Swap(ref MinVolume, ref MaxVolume);
        }

        // to support the legacy single value version
        float pitch;
        if (FParse.TryParseFloat(xmlRoot.GetAttribute("Pitch"), out pitch)) 
        {
            MinPitch = pitch;
            MaxPitch = pitch;
        }

        MinPitch = xmlRoot.GetAttrib("MinPitch", MinPitch);
        MaxPitch = xmlRoot.GetAttrib("MaxPitch", MaxPitch);
        if (MinPitch > MaxPitch)
        {
            FCoreUtil.Swap(ref MinPitch, ref MaxPitch); 
        }

        InWorld = xmlRoot.GetAttrib("InWorld", InWorld);
        // Missing attenuation attributes fall back to the fixed defaults rather than to the values
        // held before this call.
        MaxAttenuateDistance = xmlRoot.GetAttrib("MaxAttenuateDistance", 1.5f);
        MinAttenuateDistance = xmlRoot.GetAttrib("MinAttenuateDistance", 1.0f);
    }
    public float GetVolume(float parentVolume)
    {
        // For example, a range of 0.5 to 0.5 with a parent volume of 0.8 returns 0.4.
        float result = FRandom.Generic.RangeFloat(MinVolume, MaxVolume);
        result *= parentVolume;
        return result;
    }

    public float GetPitch(float parentPitch)
    {
        float result = FRandom.Generic.RangeFloat(MinPitch, MaxPitch);
        result *= parentPitch;
        return result;
    }
}
