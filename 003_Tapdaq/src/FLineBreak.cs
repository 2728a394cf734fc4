/*
 * Finds the places where a line of Unicode text may, must or must not break, giving one status per
 * UTF-16 code unit. GetBreaks reads the text one code point at a time with GetNextChar. It looks
 * up each code point's class, first in an optional per-language range table and then in the
 * default index. It then settles the ambiguous classes with resolve_lb_class and decides each
 * break from the pair-table baTable, using the class that leads the current run and the class of
 * the character before. The static tables lb_prop_lang_map, lb_prop_index and baTable are read
 * without null checks, so they must be filled before the first call.
 */
using System.Collections.Generic;
 
public partial class FLineBreak
{
    /// <summary>
    /// Sentinel that GetNextChar returns when no further character can be read.
    /// </summary>
    public const uint EOS = 0xFFFF;
    /// <summary>
    /// The order of the values matters: baTable is indexed by (int)class - 1, so LBP_Undefined (0)
    /// has no row and LBP_OP is row and column 0. LBP_Undefined also marks the end of a range
    /// array.
    /// </summary>
    public enum FLineBreakClass
    {
        LBP_Undefined = 0,
 
        // Non-tailorable Line Breaking Classes
        LBP_OP,
        LBP_CL,
        LBP_CP,
        LBP_QU,
        LBP_GL,
        LBP_NS,
        LBP_EX,
        LBP_SY,
        LBP_IS,
        LBP_PR,
        LBP_PO,
        LBP_NU,
        LBP_AL,
        LBP_ID,
        LBP_IN,
        LBP_HY,
        LBP_BA,
        LBP_BB,
        LBP_B2,
        LBP_ZW,
        LBP_CM,
        LBP_WJ,
        LBP_H2,
        LBP_H3,
        LBP_JL,
        LBP_JV,
        LBP_JT,
 
        // Tailorable Line Breaking Classes
        LBP_AI,
        LBP_BK,
        LBP_CB,
        LBP_CR,
        LBP_LF,
        LBP_NL,
        LBP_SA,
        LBP_SG,
        LBP_SP,
        LBP_XX
    };
 
    /// <summary>
    /// One inclusive range of code points, start to end, that share the class prop.
    /// </summary>
    public class FLineBreakProperties
    {
        public uint start;
        public uint end;
        public FLineBreakClass prop;
 
        public FLineBreakProperties(uint s, uint e, FLineBreakClass p)
        {
            start = s;
            end = e;
            prop = p;
        }
    };
 
    /// <summary>
    /// Default-index bucket: code points up to end are looked up in lbpArray starting at lbpIndex,
    /// so the search does not scan from the start of the table.
    /// </summary>
    public class FLineBreakPropertiesIndex
    {
        public uint end;
        public FLineBreakProperties[] lbpArray;
        public int lbpIndex;
    };
 
    /// <summary>
    /// Maps a language code to the range table that overrides the default classes; entries must be
    /// sorted by start and end with an LBP_Undefined entry.
    /// </summary>
    protected static Dictionary<string, FLineBreakProperties[]> lb_prop_lang_map;
    /// <summary>
    /// Buckets sorted by end; the last one must cover every code point, or
    /// get_char_lb_class_default runs off the array.
    /// </summary>
    protected static FLineBreakPropertiesIndex[] lb_prop_index;
 
    public enum BreakAction
    {
        DIR_BRK = 0,     /* direct break opportunity */
        IND_BRK = 1,     /* indirect break opportunity */
        CMI_BRK = 2,     /* indirect break opportunity for combining marks */
        CMP_BRK = 3,     /* prohibited break for combining marks */
        PRH_BRK = 4      /* prohibited break */
    };
 
    /// <summary>
    /// Indexed [lead - 1, next - 1] and gives the action for the boundary between a lead class and
    /// the next class.
    /// </summary>
    protected static BreakAction[,] baTable;
 
    /// <summary>
    /// Index k of the result holds the status of the gap after code unit k: the low half of a
    /// surrogate pair's first unit gets InsideAChar, and the last character gets MustBreak. A null
    /// or empty string returns null.
    /// </summary>
    public static FLineBreakStatus[] GetBreaks(string s, string lang)
    {
        if (s == null)
        {
            return null;
        }
 
        uint ch;
        FLineBreakClass lastCh;
        FLineBreakStatus[] breaks = new FLineBreakStatus[s.Length];
        FLineBreakClass lead = FLineBreakClass.LBP_Undefined;
        int i = 0;
        int shift = 0;
        bool done = false;
 
        // shift trails i and starts at -1, so the first ++shift inside the loop lands on 0, the
        // last unit of the first character.
        --shift;
        ch = GetNextChar(s, ref i);
        if (ch == EOS)
        {
            return null;
        }
 
        FLineBreakProperties[] lbpArray = get_lb_prop_lang(lang);
        // The first character's resolved class becomes the lead against which the next character
        // is compared.
        lead = resolve_lb_class(get_char_lb_class_lang(ch, lbpArray), lang);
        lastCh = FLineBreakClass.LBP_Undefined;
        while (!done)
        {
            // Each time a forced break restarts the outer loop, the new lead is normalised: line
            // feeds become BK, CB acts as BA and a leading space acts as WJ.
            switch (lead)
            {
                case FLineBreakClass.LBP_LF:
                case FLineBreakClass.LBP_NL:
                    lead = FLineBreakClass.LBP_BK;
                    break;
                case FLineBreakClass.LBP_CB:
                    lead = FLineBreakClass.LBP_BA;
                    break;
                case FLineBreakClass.LBP_SP:
                    lead = FLineBreakClass.LBP_WJ;
                    break;
                default:
                    break;
            }
 
            while (true)
            {
                ++shift;
                // For a surrogate pair i has moved two units, so the first unit is marked
                // InsideAChar and shift ends on the pair's last unit.
                for (; shift < i - 1; ++shift)
                {
                    breaks[shift] = FLineBreakStatus.InsideAChar;
                }
                // Keeps the class of the previous character, so the indirect cases below can tell
                // whether a space stood between the lead and this character.
                FLineBreakClass leadClassBefSP = lastCh;
                ch = GetNextChar(s, ref i);
                if (ch == EOS)
                {
                    done = true;
                    break;
                }
 
                lastCh = get_char_lb_class_lang(ch, lbpArray);
                // A break is forced after BK, and after a CR that is not followed by LF, so CR LF
                // stays one line end. Breaking out of the inner loop restarts with the new lead.
                if ((lead == FLineBreakClass.LBP_BK) ||
                    ((lead == FLineBreakClass.LBP_CR) && (lastCh != FLineBreakClass.LBP_LF)))
                {
                    breaks[shift] = FLineBreakStatus.MustBreak;
                    lead = resolve_lb_class(lastCh, lang);
                    break;
                }
 
                switch (lastCh)
                {
                    // No break before a space, and the lead is kept, so spaces are transparent to
                    // the next table lookup.
                    case FLineBreakClass.LBP_SP:
                        breaks[shift] = FLineBreakStatus.NoBreak;
                        break;
                    case FLineBreakClass.LBP_BK:
                    case FLineBreakClass.LBP_LF:
                    case FLineBreakClass.LBP_NL:
                        breaks[shift] = FLineBreakStatus.NoBreak;
                        lead = FLineBreakClass.LBP_BK;
                        break;
                    case FLineBreakClass.LBP_CR:
                        breaks[shift] = FLineBreakStatus.NoBreak;
                        lead = FLineBreakClass.LBP_CR;
                        break;
                    case FLineBreakClass.LBP_CB:
                        breaks[shift] = FLineBreakStatus.AllowBreak;
                        lead = FLineBreakClass.LBP_BA;
                        break;
                    default:
                        {
                            lastCh = resolve_lb_class(lastCh, lang);
                            // Example: with lead AL, a space, then AL, an IND_BRK entry becomes
                            // AllowBreak because leadClassBefSP is SP; without the space it is
                            // NoBreak.
                            switch (baTable[(int)lead - 1, (int)lastCh - 1])
                            {
                                case BreakAction.DIR_BRK:
                                    breaks[shift] = FLineBreakStatus.AllowBreak;
                                    break;
                                case BreakAction.IND_BRK:
                                case BreakAction.CMI_BRK:
                                    if (leadClassBefSP == FLineBreakClass.LBP_SP)
                                    {
                                        breaks[shift] = FLineBreakStatus.AllowBreak;
                                    }
                                    else
                                    {
                                        breaks[shift] = FLineBreakStatus.NoBreak;
                                    }
                                    break;
                                case BreakAction.CMP_BRK:
                                    breaks[shift] = FLineBreakStatus.NoBreak;
                                    if (leadClassBefSP != FLineBreakClass.LBP_SP)
                                    {
                                        // This continue goes to the next pass of the inner loop
                                        // and skips lead = lastCh, so a combining mark with no
                                        // space before it takes on the lead's class.
                                        continue;
                                    }
                                    break;
                                case BreakAction.PRH_BRK:
                                    breaks[shift] = FLineBreakStatus.NoBreak;
                                    break;
                            }
 
                            lead = lastCh;
                        }
                        break;
                }
            }
        }
        // shift now points at the last unit of the last character, the end of the text.
        breaks[shift] = FLineBreakStatus.MustBreak;
        // Units are left over only when GetNextChar stopped on a high surrogate at the very end of
        // the string.
        while (i < s.Length)
        {
            breaks[i++] = FLineBreakStatus.InsideAChar;
        }
        return breaks;
    }
 
    /// <summary>
    /// Advances index past one code point. Example: D83D DE00 gives (0x3D &lt;&lt; 10) + 0x200 +
    /// 0x10000 = 0x1F600 and moves index by 2.
    /// </summary>
    public static uint GetNextChar(string s, ref int index)
    {
        if (index == s.Length)
        {
            return EOS;
        }
        char ch = s[index++];
 
        if (ch >= 0xD800 && ch <= 0xDBFF)
        {
            if (index == s.Length)
            {
                // Steps back so index stays on the dangling high surrogate, and the caller sees
                // the end of input.
                --index;
                return EOS;
            }
 
            if (s[index] >= 0xDC00 && s[index] <= 0xDFFF)
            {
                uint sur = ((uint)(ch & 0x3FF) << 10);
                sur += (uint)(s[index++] & 0x3FF) + 0x10000;
                return sur;
            }
        }
        // A lone surrogate, high without a low after it or a bare low, is returned as its own code
        // unit.
        return (uint)ch;
    }
 
    protected static FLineBreakProperties[] get_lb_prop_lang(string lang)
    {
        FLineBreakProperties[] res;
        if (lang == null || !lb_prop_lang_map.TryGetValue(lang, out res))
            return null;
        return res;
    }
 
    /// <summary>
    /// Scans forward from lbpIndex and stops at the LBP_Undefined terminator or at a range that
    /// starts past ch. Because the ranges are sorted, a miss returns LBP_XX.
    /// </summary>
    protected static FLineBreakClass get_char_lb_class(uint ch, FLineBreakProperties[] lbpArray, int lbpIndex)
    {
        for (int i = lbpIndex; lbpArray[i].prop != FLineBreakClass.LBP_Undefined && ch >= lbpArray[i].start; ++i)
        {
            if (ch <= lbpArray[i].end)
            {
                return lbpArray[i].prop;
            }
        }
        return FLineBreakClass.LBP_XX;
    }
 
    /// <summary>
    /// Skips to the first bucket whose end is at least ch, then searches only that bucket's part of
    /// the range table.
    /// </summary>
    protected static FLineBreakClass get_char_lb_class_default(uint ch)
    {
        int index = 0;
        while (ch > lb_prop_index[index].end)
        {
            ++index;
        }
        return get_char_lb_class(ch, lb_prop_index[index].lbpArray, lb_prop_index[index].lbpIndex);
    }
 
    /// <summary>
    /// The language table wins when it knows the character; LBP_XX from it means "not listed" and
    /// falls through to the defaults.
    /// </summary>
    protected static FLineBreakClass get_char_lb_class_lang(uint ch, FLineBreakProperties[] lbpLang)
    {
        if (lbpLang != null)
        {
            FLineBreakClass retval = get_char_lb_class(ch, lbpLang, 0);
            if (retval != FLineBreakClass.LBP_XX)
            {
                return retval;
            }
        }
        return get_char_lb_class_default(ch);
    }
 
    /// <summary>
    /// AI becomes ID for zh, ja and ko and AL otherwise; SA, SG and XX always resolve to AL.
    /// </summary>
    protected static FLineBreakClass resolve_lb_class(FLineBreakClass lbc, string lang)
    {
        if (lbc == FLineBreakClass.LBP_AI)
        {
            if ((lang != null) && (lang == "zh" || lang == "ja" || lang == "ko"))
            {
                return FLineBreakClass.LBP_ID;
            }
            return FLineBreakClass.LBP_AL;
        }
        else if ((lbc == FLineBreakClass.LBP_SA) || (lbc == FLineBreakClass.LBP_SG) || (lbc == FLineBreakClass.LBP_XX))
        {
            return FLineBreakClass.LBP_AL;
        }
 
        return lbc;
    }
}
