/*
 * Holds a Fix64 range where a negative bound means unset. The range is read from XML attributes
 * and blended by a quality factor.
 */
using System.Xml;

    /// <summary>
    /// Min/Max defined floating values that can be calculated between min and max using a quality factor
    /// </summary>
    public class Fix64MinMax
    {       
        public bool HasValue { get { return HasMin; } }
        
        /// <summary>
        /// Both bounds start at -1, so HasMin and HasMax are false until a value of zero or more is
        /// set; HasValue follows HasMin alone.
        /// </summary>
        public bool HasMin { get { return mMin >= Fix64.Zero; } }
        public Fix64 Min { get { return mMin; } set { mMin = value; } }

        public bool HasMax { get { return mMax >= Fix64.Zero; } }
        public Fix64 Max { get { return mMax; } set { mMax = value; } }

        public void ParseXml( XmlElement root, string attributeName ) 
        {
            mMin = root.GetAttrib( attributeName, mMin );
            // The max comes from the same attribute name with 2 appended, such as Damage and
            // Damage2, and a missing attribute keeps the current value.
            mMax = root.GetAttrib( attributeName+"2", mMax );
        }

        public Fix64MinMax DeepCopy() { return new Fix64MinMax() { mMin = this.mMin, mMax = this.mMax }; }

        public Fix64 GetValue( Fix64 qualityFactor )
        {
            Fix64 value;
            if(HasMax)
            {
                // With a max, the result is min plus the factor's share of the span; for example,
                // min 2, max 6 and factor 0.5 give 4. Without a max it is just min, which is -1
                // when unset.
                value = (mMax - mMin) * qualityFactor;
                value += mMin;
            }
            else
            {
                value = mMin;
            }

            return value;
        }

        public void Save( FBinWriter writer )
        {
            // Writes min then max, the order Load reads them back.
            writer.Write( mMin );
            writer.Write( mMax );
        }

        public void Load( FBinReader reader )
        {
            mMin = reader.ReadFix64();
            mMax = reader.ReadFix64();
        }

        protected Fix64 mMin = (Fix64)(-1);
        protected Fix64 mMax = (Fix64)(-1);
    }
