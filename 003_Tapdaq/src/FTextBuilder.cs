/*
 * Turns a small XML-style markup into a list of colored text and image spans, then lays those
 * spans out as lines of letter quads with wrapping, clipping, ellipsis truncation and optional
 * spline bending. The string overload of GetSpansFromMarkup wraps the markup in a root element and
 * parses it, or reuses a document from a bounded least-recently-used cache held in mMemoizedXML
 * and mMemoizedXMLList. It then passes the document to the second overload, which walks it
 * depth-first while tracking color, list and paragraph state. GetQuadInfoForText consumes those
 * spans and returns null when a glyph cannot be obtained. A registered nickname provider supplies
 * the text for nickname lookups, and a separate struct holds preset touch keyboard settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FTextBuilder
{
    /// <summary>
    /// Supplies the text for a lookup tag whose name is "nickname". When several handlers are
    /// registered, invoking a multicast Func returns the result of the last one.
    /// </summary>
    private static event Func<string> NicknameEvent;

    /// <summary>
    /// On a cache hit, the out document is the same cached XmlDocument object that every caller
    /// with identical markup receives. On a parse failure it is the document that failed to load,
    /// and the result is the single PARSE_ERROR span.
    /// </summary>
    public static System.Collections.Generic.List<FTextSpan> GetSpansFromMarkup(System.String markedUpText, FFont defaultFont, UnityEngine.Color defaultColor, out System.Xml.XmlDocument doc)
    {
        // Wrap our markup to a root item and out as XML
        string text = "<markup xml:space='preserve'>" + markedUpText + "</markup>";

        // The null here is how the cache-hit branch below tells a fresh parse apart from a cached
        // one.
        doc = null;

        XMLCacheEntry cacheEntry = null;
        // A parse happens when caching is off or the wrapped text is not a key yet. On a miss,
        // TryGetValue leaves cacheEntry null.
        if (!FConfigCore.CacheXMLMarkup || !mMemoizedXML.TryGetValue(text, out cacheEntry))
        {
            doc = new System.Xml.XmlDocument();
            // With no resolver, loading does not fetch any external resources that the markup
            // refers to.
            doc.XmlResolver = null;
            // Whitespace-only text between tags is kept as text nodes, so spaces between tags
            // still produce spans.
            doc.PreserveWhitespace = true;

            try
            {
                // Markup with an unescaped ampersand or an unbalanced tag throws here.
                doc.LoadXml(text);
            }
            catch (System.Exception)
            {
                // Due to markup errors, this parsing can fail sometimes.
                // So instead of breaking button/text labels entirely, we'll just show "PARSE_ERROR" and the bad string

                var spans = new System.Collections.Generic.List<FTextSpan>();
                // Nothing is cached on failure, so the same bad string is parsed again, and fails
                // again, on every call.
                var ts = new FTextSpanString();
                ts.Text = "PARSE_ERROR: " + markedUpText;
                ts.Color = defaultColor;
                ts.Font = defaultFont;
                spans.Add(ts);

                return spans;
            }

            if (FConfigCore.CacheXMLMarkup)
            {
                // The key is the wrapped text, so two calls with the same markup share one entry.
                cacheEntry = new XMLCacheEntry(text, doc);
                mMemoizedXML[text] = cacheEntry;
                // The list order records recency: the first node is the least recently used entry
                // and the last node is the newest.
                mMemoizedXMLList.AddLast(cacheEntry);

                const int maxSize = 500;
                // When the 501st distinct entry is added, the oldest one is dropped from both the
                // list and the dictionary, which keeps the two collections in sync.
                if (mMemoizedXMLList.Count > maxSize)
                {
                    var earliest = mMemoizedXMLList.First;
                    mMemoizedXMLList.RemoveFirst();
                    mMemoizedXML.Remove(earliest.Value.TextKey);
                }
            }
        }

        // This branch runs only on a cache hit: no new document was parsed, yet an entry was
        // found.
        if (FConfigCore.CacheXMLMarkup && doc == null && cacheEntry != null)
        {
            // Fetch cached document
            doc = cacheEntry.XmlDoc;

            // Don't let it fall out of cache
            mMemoizedXMLList.Remove(cacheEntry);
            // Moving the entry to the tail protects it from the next eviction, which turns the cap
            // into least-recently-used eviction. LinkedList.Remove(T) searches the list linearly.
            mMemoizedXMLList.AddLast(cacheEntry);
        }

        return GetSpansFromMarkup(doc, defaultFont, defaultColor);
    }

    /// <summary>
    /// The first callback runs when a node is entered and the second when it is left, so opening
    /// tags set state and closing tags undo it. isList, orderedList, orderedListCount, isHTML and
    /// inParagraph are single values, not stacks: a nested list restarts the count, and the first
    /// closing tag of a kind clears that state for any enclosing tag too.
    /// </summary>
    public static System.Collections.Generic.List<FTextSpan> GetSpansFromMarkup(System.Xml.XmlDocument doc, FFont defaultFont, UnityEngine.Color defaultColor)
    {
        System.Collections.Generic.List<FTextSpan> spans = new System.Collections.Generic.List<FTextSpan>();

        // Returns an empty list for a null document or a document with no root element.
        if (doc == null || doc.DocumentElement == null)
        {
            return spans;
        }

        // This colorStack thing is a way of keeping color state to go back to after a color tag is closed
        System.Collections.Generic.Stack<UnityEngine.Color> colorStack = new System.Collections.Generic.Stack<UnityEngine.Color>();
        // The default color sits at the bottom of the stack. Every color opening tag pushes
        // exactly one entry and every color closing tag pops one, so Peek always has a value while
        // the tags are balanced.
        colorStack.Push(defaultColor);

        // Numbering starts at 1 and restarts at each ul or ol opening tag.
        int orderedListCount = 1;
        bool orderedList = false;
        bool isHTML = false;
        bool inParagraph = false;
        bool isList = false;

        doc.DocumentElement.DoDepthFirst(
            (System.Xml.XmlNode child) =>
            {
                // Depth-first recursive search for tags

                if (child.NodeType == System.Xml.XmlNodeType.Text)
                {
                    FTextSpanString ts = new FTextSpanString();

                    string value = child.Value;
                    // Inside a paragraph, line feeds from the source become spaces. The
                    // paragraph's own closing tag adds its "\n\n", so the line breaks come from
                    // structure rather than from source formatting.
                    if (inParagraph)
                    {
                        value = value.Replace('\n', ' ');
                    }

                    ts.Text = value;
                    ts.Font = defaultFont;
                    // Every text span takes the innermost active color, which is the top of the
                    // stack.
                    ts.Color = colorStack.Peek();
                    spans.Add((FTextSpan)ts);

                    
                }
                else if (child.NodeType == System.Xml.XmlNodeType.CDATA)
                {
                    FTextSpanString ts = new FTextSpanString();
                    // CDATA ignores paragraph mode and plain text ignores html mode; each kind of
                    // node checks only its own flag.
                    if (isHTML)
                    {
                        ts.Text = child.Value.Replace("\n", string.Empty); // remove line feeds and add breaks : <br>
                    }
                    else
                    {
                        ts.Text = child.Value;
                    }
                    ts.Color = colorStack.Peek();
                    ts.Font = defaultFont;
                    spans.Add((FTextSpan)ts);

                }
                else if (child.NodeType == System.Xml.XmlNodeType.Element)
                {
                    System.Xml.XmlElement child2 = (System.Xml.XmlElement)child;

                    // Look for supported tags and such

                    if ((child2 as System.Xml.XmlElement).Name == "color")
                    {
                        // A hex attribute wins over a name attribute when both are present.
                        string attrib = child2.GetAttrib("hex");
                        if (attrib != null)
                        {
                            // We have a hex color
                            UnityEngine.Color color = FUtil.ColorFromHex(attrib);

                            // Cache it in our color stack
                            colorStack.Push(color);
                        }
                        else
                        {
                            attrib = child2.GetAttrib("name");
                            if (attrib != null)
                            {
                                // We have a named color
                                UnityEngine.Color color = FColorNames.Get(attrib);
                                        
                                // Cache it in our color stack
                                colorStack.Push(color);
                            }
                            else
                            {
                                // Keep the current color so the closing tag has something to revert
                                colorStack.Push(colorStack.Peek());
                            }
                        }
                    }
                    else if ((child2 as System.Xml.XmlElement).Name == "image")
                    {
                        // An image tag without a name attribute adds no span.
                        string attrib = child2.GetAttrib("name");
                        if (attrib != null)
                        {
                            // We have an inline image, so let's use it!
                            FTextSpanImage ts = new FTextSpanImage();
                            ts.SetElementByName(attrib);

                            spans.Add(ts);
                        }
                    }
                    else if ((child2 as System.Xml.XmlElement).Name == "lookup")
                    {
                        string attrib = child2.GetAttrib("name");
                        // Every other name on a lookup tag adds nothing.
                        if (!System.String.IsNullOrEmpty(attrib) && attrib == "nickname")
                        {
                            // With no provider registered, the lookup tag produces no text at all.
                            if (NicknameEvent != null)
                            {
                                // Nickname lookup!
                                string playerName = FCoreUtil.UnEscapeXML(NicknameEvent());

                                // An empty or null nickname is replaced by the localized default
                                // player name.
                                if (System.String.IsNullOrEmpty(playerName))
                                {
                                    playerName = FLoc.GetString("PlayerName.Default", false);
                                }

                                FTextSpanString ts = new FTextSpanString();
                                ts.Text = playerName;
                                ts.Color = colorStack.Peek();
                                ts.Font = defaultFont;

                                spans.Add(ts);
                            }
                        }
                    }
                    else if ((child2 as System.Xml.XmlElement).Name == "html")
                    {
                        isHTML = true;
                    }
                    else if ((child2 as System.Xml.XmlElement).Name == "ul" || (child2 as System.Xml.XmlElement).Name == "ol")
                    {
                        isList = true;
                        orderedListCount = 1;
                        // Each li inside this list checks this flag to choose between a number and
                        // a dash.
                        orderedList = (child2 as System.Xml.XmlElement).Name == "ol";
                    }
                    else if ((child2 as System.Xml.XmlElement).Name == "li")
                    {
                        // An li outside any list gets no marker, but its closing tag still adds a
                        // line feed.
                        if (isList)
                        {
                            FTextSpanString ts = new FTextSpanString();
                            if (orderedList)
                            {
                                // For example, the third item of an ol gets the prefix "   3. ",
                                // and the counter moves to 4.
                                ts.Text = "   " + orderedListCount + ". ";
                                orderedListCount++;
                            }
                            else
                            {
                                ts.Text = "   - ";
                            }
                            ts.Color = colorStack.Peek();
                            ts.Font = defaultFont;
                            spans.Add(ts);
                        }
                    }
                    else if ((child2 as System.Xml.XmlElement).Name == "p")
                    {
                        inParagraph = true;
                    }
                    else if ((child2 as System.Xml.XmlElement).Name == "br")
                    {
                        FTextSpanString ts = new FTextSpanString();
                        ts.Text = "\n";
                        ts.Color = colorStack.Peek();
                        ts.Font = defaultFont;
                        spans.Add(ts);
                    }
                    else
                    {
                        // Try a special tag...
                        string special = FLoc.ParseSpecialTag(child2);

                        // Any tag name not handled above is offered to FLoc.ParseSpecialTag. A
                        // span is added only when FCoreUtil.Valid accepts the returned string.
                        if (FCoreUtil.Valid(special))
                        {
                            FTextSpanString ts = new FTextSpanString();
                            ts.Text = special;
                            ts.Color = colorStack.Peek();
                            ts.Font = defaultFont;
                            spans.Add(ts);
                        }
                    }
                }
            },
            (System.Xml.XmlNode child) =>
            {
                // On the way out...

                if (child.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (child.Name == "color")
                    {
                        // We're ending a color tag, so just revert to previous color in our stack
                        colorStack.Pop();
                    }
                    else if (child.Name == "html")
                    {
                        isHTML = false;
                    }
                    else if (child.Name == "ol" || child.Name == "ul")
                    {
                        isList = false;

                        // Closing a list adds one line feed after its last item's own line feed,
                        // which leaves a blank line.
                        FTextSpanString ts = new FTextSpanString();
                        ts.Text = "\n";
                        ts.Color = colorStack.Peek();
                        ts.Font = defaultFont;
                        spans.Add(ts);
                    }
                    else if ((child as System.Xml.XmlElement).Name == "li")
                    {
                        FTextSpanString ts = new FTextSpanString();
                        ts.Text = "\n";
                        ts.Color = colorStack.Peek();
                        ts.Font = defaultFont;
                        spans.Add(ts);
                    }
                    else if ((child as System.Xml.XmlElement).Name == "p")
                    {
                        inParagraph = false;

                        // Closing a paragraph adds two line feeds, which separates paragraphs by a
                        // blank line.
                        FTextSpanString ts = new FTextSpanString();
                        ts.Text = "\n\n";
                        ts.Color = colorStack.Peek();
                        ts.Font = defaultFont;
                        spans.Add(ts);
                    }

                }
            } );

        return spans;
    }

    /// <summary>
    /// Removing the delegate before adding it keeps a repeated registration of the same delegate
    /// from making it appear twice in the invocation list.
    /// </summary>
    public static void AddNicknameEvent(Func<string> func)
    {
        NicknameEvent -= func;
        NicknameEvent += func;
    }

    public static void RemoveNicknameEvent(Func<string> func)
    {
        FTextBuilder.NicknameEvent -= func;
    }
    
    /// <summary>
    /// Returns an empty list when there are no spans or no characters. Returns null when a dynamic
    /// glyph cannot be requested or found, and in that case sets fontFailed only when the missing
    /// character calls for a fallback font. Lines and quads are taken from FTextBuilderPools. The
    /// letter index i maps to a span through spanHelper, and i can move backwards when a line
    /// wraps.
    /// </summary>
    public static List<FLetterQuadLine> GetQuadInfoForText(List<FTextSpan> spans, FTextParams textParams, bool allowShrink, float wrapScale, bool convertToEllipses, FFont baseFont, out bool fontFailed, bool maxFallBackReached, int dynamicFontSize = 24, FontStyle dynamicFontStyle = FontStyle.Normal)
    {

        float cornerMultiplier = Futile.DisplayScale;
        fontFailed = false;

        if (baseFont.mIsDynamic)
        {
            // For example, a size of 24 with a point-scale multiplier of 1.25 becomes 30.
            dynamicFontSize = Mathf.RoundToInt(dynamicFontSize * baseFont.mDynamicPointScaleMult);
        }

        // Futile display scale is based on 720P
        // If we're under, we'll usually want to supersample
        // Problem is, that gets a bit less accurate the smaller the scale is...
        // So we'll cap at 0.5 to keep things from being too small blurry
        cornerMultiplier *= 2f;
        // For example, a display scale of 0.375 doubles to 0.75 and is kept, while 0.6 doubles to
        // 1.2 and is capped at 1. The multiplier is at most 1 here, and becomes exactly 2 when
        // DynamicSuperSample is on.
        cornerMultiplier = Mathf.Min(1f, cornerMultiplier);

        if (FConfigCore.DynamicSuperSample)
        {
            // Always supersample for a forced aesthetic look over a more accurate size
            cornerMultiplier = 2f;
        }

        float texelSize = cornerMultiplier * dynamicFontSize;

        // This is the pixel size at which glyphs are requested from the dynamic font; for example,
        // 0.75 × 24 gives 18. Any fractional part is truncated.
        int integerTexelSize = (int)texelSize;
        // Scales kerning-pair values relative to a 48-point size; for example, a size of 24 gives
        // 0.5.
        float dynamicSpaceMultiplier = dynamicFontSize / 48f;

        // Every horizontal advance below is multiplied by this, and it stays 1 throughout this
        // method.
        float toOriginalFontSize = 1.0f;

        List<FLetterQuadLine> lines = new System.Collections.Generic.List<FLetterQuadLine>();
        if (spans == null || spans.Count <= 0)
        {
            return lines;
        }

        FTextSpanListHelper spanHelper = new FTextSpanListHelper(spans);

        int totalLength = spanHelper.TotalLength;

        if (totalLength <= 0)
        {
            return lines;
        }

        // The break array is read at the same index i as the letters, so it has to cover
        // TotalLength entries.
        string wrapString = spanHelper.GetWrapString();
        FLineBreakStatus[] breaks = FLineBreak.GetBreaks(wrapString, FLoc.UILanguageShort);

        float curX = 0;
        float boundsCurY = 0;
        float curY = 0;
        char prevChar = '\0';

        float myLineHeight = 0;

        if (baseFont.mIsDynamic)
        {
            myLineHeight = Mathf.Round(dynamicFontSize / baseFont.UnityFontBaseSize * baseFont.LineHeight + textParams.scaledLineHeightOffset + textParams.scaledLineHeightOffset);

            // Check and see if a manual line height has been specified...
            float manualLineHeight;
            // A manual line height for this size replaces the computed height. The offset terms
            // are then added again.
            if (baseFont.TryGetManualLineHeight(dynamicFontSize, out manualLineHeight))
            {
                myLineHeight = manualLineHeight + textParams.scaledLineHeightOffset + textParams.scaledLineHeightOffset;
            }

            for (int c = 0; c < spans.Count; c++)
            {
                FTextSpanString spanString = spans[c] as FTextSpanString;

                if (spanString != null)
                {
                    // Every string span's characters are requested into the font texture at the
                    // texel size before layout starts. One failed request aborts the whole layout
                    // with null.
                    bool result = baseFont.WrappedRequestCharactersInTexture(spanString.Text, integerTexelSize, dynamicFontStyle);
                    if (result == false)
                    {
                        return null;
                    }
                }

            }
        }
        // Non-Padded line height for dynamic fonts will cause different lines to display at different heights for tensors etc
        else
        {
            // Bitmap fonts take their line height without rounding or size scaling.
            myLineHeight = baseFont.LineHeight + textParams.scaledLineHeightOffset + baseFont.ScaledLineHeightOffset;
        }

        // The sentinels are chosen so that the first quad placed on a line sets both the minimum
        // and the maximum.
        float curMinX = 100000; // more than 1024... but bounded otherwise we get huge render textures
        float curMaxX = -100000;

        // boundsCurY stays 0, so every line's bounds spans the same vertical range; only curY
        // moves each line down.
        float boundsMinY = boundsCurY - myLineHeight;
        float boundsMaxY = boundsCurY;

        FLetterQuadLine curLine = FTextBuilderPools.FLetterQuadLinePool.Get();

        // A value of -1 means the current line has no break opportunity yet, so a wrap cannot cut
        // back to one.
        int lastBreakIndex = -1;
        // A clip size of zero or less turns that kind of clipping off.
        bool doClipWidth = textParams.ClipWidth > 0;
        bool doClipHeight = textParams.ClipHeight > 0;

        bool heightClipped = false;

        // Since this is a negative number, subtract to remove
        float clipYMin = -textParams.ClipHeight - baseFont.VerticalCenteringOffset;

        for (int i = 0; i < totalLength; ++i)
        {
            // Scan ahead to figure out what span we're up to...
            spanHelper.SetIndex(i);
            FTextSpan span = spanHelper.Span;

            Color32 color = span.Color;
            // This sentinel stands in for image spans. It also becomes prevChar, which feeds the
            // kerning key of the next letter.
            char curChar = '\uFFFF';
            FFont spanFont = baseFont;

            // The exact-type comparison means a subclass of FTextSpanString would not be treated
            // as text here.
            if (span.GetType() == typeof(FTextSpanString))
            {
                FTextSpanString spanString = (FTextSpanString)span;

                curChar = spanString.Text[spanHelper.IndexWithinSpan];
                spanFont = spanString.Font;
            }

            float xOffset = 0.0f;
            float yOffset = 0.0f;
            Vector3 typeSettingsOffset;
            // The per-size typesetting vector is used in three ways: x shifts the start of each
            // line, y shifts every glyph vertically, and z widens each line's bounds at the end.
            if (baseFont.mIsDynamic && baseFont.TryGetTypesettingOffsetsBySize(dynamicFontSize, out typeSettingsOffset))
            {
                xOffset = typeSettingsOffset.x;
                yOffset = typeSettingsOffset.y;
            }


            if (i == 0)
            {
                if (spanFont.mIsDynamic)
                {
                    curX += xOffset;
                }
            }
            FLineBreakStatus br = breaks[i];



            // A mandatory break on any letter except the last closes the line, and that letter
            // gets no quad. On the last letter the break is ignored and the letter is laid out
            // like any other.
            if (br == FLineBreakStatus.MandatoryBreak && i != totalLength - 1)
            {
                // Reset to the far edge...
                curLine.Bounds = new Rect(curMinX, boundsMinY, curMaxX - curMinX, boundsMaxY - boundsMinY);
                curX = 0;
                if (spanFont.mIsDynamic)
                {
                    curX += xOffset;
                }

                curY -= myLineHeight;
                curMinX = 100000;
                curMaxX = -100000;
                boundsMinY = boundsCurY - myLineHeight;
                boundsMaxY = boundsCurY;

                // Save the old line and start a new one
                lines.Add(curLine);

                // A line that already hit the height clip is the last one saved; layout stops and
                // the final block is skipped because curLine is null.
                if (heightClipped)
                {
                    curLine = null;
                    break;
                }

                curLine = FTextBuilderPools.FLetterQuadLinePool.Get();
                lastBreakIndex = -1;

                // Remembers the letter for the kerning key of the next letter.
                prevChar = curChar;
                continue;
            }

            // Create the letter quad

            FLetterQuad curQuad = FTextBuilderPools.FLetterQuadPool.Get();

            // These uv points will be the ones we use by default to create our quad...
            // We might override stuff later if need be
            // At this point this is just a default here

            FCharInfo curInfo = null;

            if (span.GetType() == typeof(FTextSpanString))
            {
                // See if we can clean up weird chars
                if (curChar == '\u20A9')
                {
                    // One code point is replaced by another before the glyph lookup.
                    curChar = '\uFFE6';
                }

                if (baseFont.mIsDynamic)
                {
                    CharacterInfo charInfo;
                    bool foundCharInfo = baseFont.WrappedGetCharacterInfo(curChar, out charInfo, integerTexelSize, dynamicFontStyle);

                    // The glyph is missing, fallback fonts are not used up, fallback is enabled
                    // and the base font lacks the character: layout aborts and fontFailed tells
                    // the caller to retry with another font.
                    if (foundCharInfo == false && maxFallBackReached == false)
                    {
                        if (ShouldFontFallback(curChar, baseFont))
                        {
                            fontFailed = true;
                            return null;
                        }
                    }

                    if (foundCharInfo == false)
                    {
                        // The font claims to have the character but could not supply it, so layout
                        // aborts with null and fontFailed stays false.
                        if (baseFont.HasCharacter(curChar))
                        {
                            return null;
                        }

                        // A missing whitespace character is skipped with no quad and no advance.
                        if (Char.IsWhiteSpace(curChar))  // for white characters missing from the text atlases due to the game being French or Spanish or something
                        {
                            continue;
                        }

                        // Other missing characters are drawn as '?'. The result of this lookup is
                        // not checked.
                        baseFont.WrappedGetCharacterInfo('?', out charInfo, integerTexelSize, dynamicFontStyle);
                    }

                    curInfo = baseFont.GetCharInfo(charInfo, dynamicFontSize, integerTexelSize);
                }
                else
                {
                    // Bitmap glyphs come from the span's own font, which may differ from the base
                    // font.
                    curInfo = spanFont.CharInfosByID.Get(curChar);
                    if (curInfo == null)
                    {
                        // extra failsafe for a missing character, like if Markup was used for dynamic fonts.
                        if (Char.IsWhiteSpace(curChar))
                        {
                            continue;
                        }

                        // In the bitmap path, the fallback check runs only after whitespace has
                        // been skipped.
                        if (ShouldFontFallback(curChar, baseFont) && maxFallBackReached == false)
                        {
                            fontFailed = true;
                            return null;
                        }

                        curInfo = spanFont.CharInfosByID.Get('?');

                        // A font with no '?' glyph drops the character entirely.
                        if (curInfo == null)
                        {
                            continue;
                        }
                    }
                }


                curQuad.uvTopLeft = curInfo.uvTopLeft;
                curQuad.uvTopRight = curInfo.uvTopRight;
                curQuad.uvBottomRight = curInfo.uvBottomRight;
                curQuad.uvBottomLeft = curInfo.uvBottomLeft;
                curQuad.shader = spanFont.FontShader;

                float kerningValue = 0;

                if (baseFont.mIsDynamic)
                {

                    float kerningPairValue = 0;
                    if (baseFont.mDyanimcKerningPairs != null)
                    {
                        // The previous character sits in the high 16 bits and the current one in
                        // the low 16 bits; for example, 'A' followed by 'V' gives 0x00410056.
                        int kerningKey = (prevChar << 16 | curChar);
                        int kerningPair = baseFont.mDyanimcKerningPairs.GetPair(kerningKey);
                        // On a spline, fixed values replace the table value: 'a' followed by 'd'
                        // uses -35, and any character after 'r' uses 30. The 'r' rule is applied
                        // second, so it wins.
                        if (textParams.Spline != null)
                        {
                            // Dirty patch for 260 line, a&d crash into eachother
                            if (prevChar == 'a' && curChar == 'd')
                            {
                                kerningPair = -35;
                            }

                            // Dirty patch for 260 line, a&d crash into eachother
                            if (prevChar == 'r')
                            {
                                kerningPair = 30;
                            }
                        }

                        // For example, a pair value of -20 at size 24 gives -20 × 0.046875 ≈
                        // -0.94, and multiplying by 0.5 gives about -0.47.
                        kerningPairValue = kerningPair * 0.046875004f;
                        kerningPairValue *= dynamicSpaceMultiplier;

                    }
                    kerningValue = kerningPairValue + textParams.scaledKerningOffset + textParams.scaledKerningOffset;

                }
                else
                {
                    int kerningKey = (prevChar << 16 | curChar);

                    float kerningPair = 0;
                    if (spanFont.KerningInfos != null)
                    {
                        // On a miss, TryGetValue leaves the pair at 0, so unlisted pairs get only
                        // the offset terms.
                        spanFont.KerningInfos.TryGetValue(kerningKey, out kerningPair);
                    }

                    kerningValue = kerningPair + textParams.scaledKerningOffset + spanFont.ScaledKerningOffset;

                }

                // Kerning moves the pen before this glyph is placed, so it adjusts the gap after
                // the previous letter.
                curX += kerningValue;

            }
            else if (span.GetType() == typeof(FTextSpanImage))
            {

                FTextSpanImage spanImage = (FTextSpanImage)span;

                FAtlasElement ae = spanImage.AtlasElement;

                curQuad.uvTopLeft = ae.uvTopLeft;
                curQuad.uvTopRight = ae.uvTopRight;
                curQuad.uvBottomRight = ae.uvBottomRight;
                curQuad.uvBottomLeft = ae.uvBottomLeft;
                // Images always draw with the normal shader rather than the font shader, and
                // IsImage marks the quad for the renderer.
                curQuad.shader = FShader.Normal;
                curQuad.IsImage = true;


                // Trimming has to be added to the Quad rect...
                curQuad.trimLeftNormalized = ae.mTrimLeftNormalized;
                curQuad.trimBottomNormalized = ae.mTrimBottomNormalized;
                curQuad.trimWidthNormalized = ae.mTrimWidthNormalized;
                curQuad.trimHeightNormalized = ae.mTrimHeightNormalized;

                // Fake CharInfo for the benefit of our linebreaking/bounds calculation
                curInfo = new FCharInfo();
                curInfo.charID = '\uFFFF';
                // An image is one line tall and keeps its source aspect ratio; for example, a
                // height of 30 with a 64×32 source gives a width and advance of 60.
                curInfo.height = (baseFont.mIsDynamic) ? baseFont.LineHeight * dynamicFontSize / baseFont.mUnityFont.fontSize : baseFont.LineHeight;
                curInfo.width = curInfo.height * ae.SourceSize.x / ae.SourceSize.y;
                curInfo.xadvance = curInfo.width;
            }


            // Position our letter quad
            curQuad.charInfo = curInfo;
            // The rectangle hangs down from the pen: its bottom is curY minus the glyph's y offset
            // and height, plus the typesetting y shift.
            Rect curRect = new Rect(curX + curInfo.offsetX, curY + -curInfo.offsetY + -curInfo.height + yOffset, curInfo.width, curInfo.height);

            // Clip Y
            if (doClipHeight && allowShrink == false)
            {
                // A glyph lying wholly below the clip line is skipped with no advance. The line is
                // saved and layout stops at the next line break.
                if (curRect.yMax < clipYMin)
                {
                    heightClipped = true;
                    continue;
                }

                if (curRect.yMin < clipYMin)
                {
                    // This is the fraction of the glyph below the clip line. For example, with the
                    // glyph spanning -50 to -30 and clipYMin at -45, d is 5/20 = 0.25, and the
                    // bottom UVs move 25% of the way toward the top.
                    float d = (clipYMin - curRect.yMin) / (curRect.yMax - curRect.yMin);

                    // Clamp the bounds
                    curRect.yMin = clipYMin;
                    boundsMinY = clipYMin;

                    // need to make this relative to the uvs which may go the opposite way...(on a 90 degreem rotation)
                    curQuad.uvBottomLeft = curQuad.uvBottomLeft + (d * (curInfo.uvTopLeft - curInfo.uvBottomLeft));
                    curQuad.uvBottomRight = curQuad.uvBottomRight + (d * (curInfo.uvTopRight - curInfo.uvBottomRight));

                    heightClipped = true;
                }
            }

            // Clip X
            if (doClipWidth)
            {
                // Without wrapping, the first glyph that starts past the clip width ends the loop;
                // the partly filled line is still added after the loop.
                if (!textParams.Wrap && curRect.xMin > textParams.ClipWidth)
                {
                    break;
                }

                // The check uses a 5% margin: with ClipWidth 200 the limit is 190, so a glyph
                // ending at 100 with wrapScale 2 reaches 200 and triggers it.
                if ((curRect.xMax * wrapScale) > textParams.ClipWidth * 0.95f)
                {
                    // Wrapping needs at least one character on the current line. An overlong first
                    // glyph falls through to the ellipsis or hard-clip branches instead.
                    if (textParams.Wrap && curLine.HasAnyCharacters)
                    {
                        // Stepping back by one and letting the loop's ++ run means the current
                        // letter is laid out again on the new line.
                        int skipCount = 1;

                        // Wrap time!  If we have a break in our current line, we can just cut back to there and start a new line
                        if (lastBreakIndex >= 0)
                        {
                            // Get the distance since last break
                            int charsSinceBreak = i - lastBreakIndex - 1;

                            // For example, with the break at index 10 and i at 15, letters 11 to
                            // 14 are removed from this line and skipCount becomes 5. i then
                            // returns to 10, and letters 11 to 15 are laid out again on the new
                            // line.
                            if (charsSinceBreak > 0)
                            {
                                int charsToRemove = charsSinceBreak;

                                // Start by updating our max X to be the point of character before it
                                int pos = i - charsSinceBreak - 1;
                                spanHelper.SetIndex(pos);

                                // Whitespace just before the cut is removed as well, so the
                                // wrapped line does not end in trailing spaces. RemoveLast returns
                                // the new right edge.
                                while (pos >= 0 && spanHelper.IsWhiteSpace)
                                {
                                    charsToRemove++;
                                    pos--;
                                    spanHelper.SetIndex(pos);
                                }

                                curMaxX = curLine.RemoveLast(charsToRemove);
                                skipCount += charsSinceBreak;
                            }
                        }

                        // Reset to the far edge...
                        curLine.Bounds = new Rect(curMinX, boundsMinY, curMaxX - curMinX, boundsMaxY - boundsMinY);
                        curX = 0;

                        if (spanFont.mIsDynamic)
                        {
                            curX += xOffset;
                        }

                        curY -= myLineHeight;
                        curMinX = 100000;
                        curMaxX = -100000;
                        boundsMinY = boundsCurY - myLineHeight;
                        boundsMaxY = boundsCurY;

                        // Save the old line and start a new one
                        lines.Add(curLine);

                        if (heightClipped)
                        {
                            curLine = null;
                            break;
                        }

                        curLine = FTextBuilderPools.FLetterQuadLinePool.Get();
                        lastBreakIndex = -1;

                        // Go back to our break
                        i -= skipCount;
                        // The helper, span and color are re-pointed at the new index, so the
                        // letters that are laid out again take their own span's color.
                        spanHelper.SetIndex(i);

                        span = spanHelper.Span;
                        color = span.Color;

                        // Add a leading set of spaces for the next line for indentation purposes if we're injecting spaces
                        if (textParams.WrapAddSpaces > 0)
                        {
                            // One space quad is stretched to WrapAddSpaces widths, and the pen
                            // moves by the same number of advances, to indent the wrapped line.
                            curInfo = spanFont.CharInfosByID.Get(' ');

                            FLetterQuad dummyQuad = FTextBuilderPools.FLetterQuadPool.Get();
                            dummyQuad.charInfo = curInfo;
                            dummyQuad.uvTopLeft = curInfo.uvTopLeft;
                            dummyQuad.uvTopRight = curInfo.uvTopRight;
                            dummyQuad.uvBottomRight = curInfo.uvBottomRight;
                            dummyQuad.uvBottomLeft = curInfo.uvBottomLeft;
                            dummyQuad.shader = spanFont.FontShader;
                            dummyQuad.rect = new Rect(curX + curInfo.offsetX, curY - curInfo.offsetY - curInfo.height, curInfo.width * textParams.WrapAddSpaces, curInfo.height);

                            curLine.AddLetterQuad(span.Atlas, color, dummyQuad.shader, dummyQuad);

                            curMinX = Math.Min(curMinX, dummyQuad.rect.xMin);
                            curMaxX = Math.Max(curMaxX, dummyQuad.rect.xMax);

                            curX += curInfo.xadvance * spanFont.mDynamicSpacingMult * toOriginalFontSize * textParams.WrapAddSpaces;
                        }

                        prevChar = '\0'; // reset this so we don't kern the initial letter, since there is technically a break here

                        continue;
                    }
                    else if (convertToEllipses)
                    {
                        // Truncation draws three copies of this glyph after trimming the line.
                        const char ellipses = '.';

                        if (baseFont.mIsDynamic)
                        {
                            // pre-fetch texture before use
                            baseFont.WrappedRequestCharactersInTexture("" + ellipses, integerTexelSize, dynamicFontStyle);

                            CharacterInfo charInfo;
                            bool foundCharInfo = baseFont.WrappedGetCharacterInfo(ellipses, out charInfo, integerTexelSize, dynamicFontStyle);

                            if (foundCharInfo == false)
                            {
                                // Hmm, we failed to find an ideal representation for the character, try again?
                                // Something bad will probably happen...
                                return null;
                            }

                            curInfo = baseFont.GetCharInfo(charInfo, dynamicFontSize, integerTexelSize);
                        }
                        else
                        {
                            curInfo = spanFont.CharInfosByID.Get(ellipses);

                            if (curInfo == null)
                            {
                                // Hmm, we failed to find an ideal representation for the character
                                // so use a "?" symbol
                                curInfo = spanFont.CharInfosByID.Get('?');
                            }

                        }

                        // This is the advance of one dot.
                        float advanceT = curInfo.xadvance * spanFont.mDynamicSpacingMult * toOriginalFontSize;

                        // Remove last two characters if we're after the third one in the line
                        if (i > 4)
                        {
                            // Room is needed for all three dots. For example, with an advance of
                            // 8, ClipWidth 200 and the last quads ending at 196, 188 and 175: 196
                            // + 24 and 188 + 24 both exceed 200, but 175 + 24 fits, so 2 quads are
                            // removed and the dots start at 175.
                            float extraChomp = advanceT * 3f;

                            int charsToRemove = 0;
                            bool hasRoom = false;
                            // Get the width at the last character
                            { // Scoped in for a compiler bug on iOS
                                // The walk goes from the last group and last quad backwards and
                                // leaves curX at the right edge of the last quad that stays.
                                var letterQuadGroups = curLine.LetterQuadGroups;
                                if (letterQuadGroups != null)
                                {
                                    for (int j = letterQuadGroups.Count - 1; j > -1 && !hasRoom; j--)
                                    {
                                        var letterQuadGroup = letterQuadGroups[j];
                                        var quads = letterQuadGroup.Quads;
                                        for (int k = quads.Count - 1; k >= 0; k--)
                                        {
                                            var quad = quads[k];
                                            curX = quad.rect.xMax;
                                            // Do we have room?
                                            if (curX + extraChomp <= textParams.ClipWidth)
                                            {
                                                // We're fine: back out
                                                hasRoom = true;
                                                break;
                                            }
                                            charsToRemove++;
                                        }
                                    }
                                }
                            }

                            // Still clipping, so chop off a bit more text
                            if (charsToRemove > 0)
                            {
                                curLine.RemoveLast(charsToRemove);
                            }
                        }

                        if (curInfo != null)
                        {
                            // Each dot is placed at the pen and extends the line's bounds. The
                            // loop then ends, and the line is added after the loop because curLine
                            // is still set.
                            for (int dotIter = 0; dotIter < 3; ++dotIter)
                            {
                                FLetterQuad dummyQuad = FTextBuilderPools.FLetterQuadPool.Get();
                                dummyQuad.charInfo = curInfo;
                                dummyQuad.uvTopLeft = curInfo.uvTopLeft;
                                dummyQuad.uvTopRight = curInfo.uvTopRight;
                                dummyQuad.uvBottomRight = curInfo.uvBottomRight;
                                dummyQuad.uvBottomLeft = curInfo.uvBottomLeft;
                                dummyQuad.shader = spanFont.FontShader;
                                dummyQuad.rect = new Rect(curX + curInfo.offsetX, curY - curInfo.offsetY - curInfo.height, curInfo.width, curInfo.height);

                                curLine.AddLetterQuad(span.Atlas, color, dummyQuad.shader, dummyQuad);

                                curMinX = Math.Min(curMinX, dummyQuad.rect.xMin);
                                curMaxX = Math.Max(curMaxX, dummyQuad.rect.xMax);

                                curX += advanceT;
                            }
                        }

                        break;
                    }
                    else
                    {
                        // This is the fraction of the glyph's width that stays visible. For
                        // example, with the glyph spanning 190 to 210 and ClipWidth 200, d is 0.5,
                        // and the right UVs move halfway toward the left.
                        float d = (textParams.ClipWidth - curRect.xMin) / (curRect.xMax - curRect.xMin);

                        // Ok, we have to clip a character...
                        curRect.xMax = textParams.ClipWidth;

                        curQuad.uvTopRight = curInfo.uvTopLeft + (d * (curInfo.uvTopRight - curInfo.uvTopLeft));
                        curQuad.uvBottomRight = curInfo.uvBottomLeft + (d * (curInfo.uvBottomRight - curInfo.uvBottomLeft));

                        curQuad.rect = curRect;
                        curLine.AddLetterQuad(span.Atlas, color, curQuad.shader, curQuad);
                        // These bounds come from curMinX and curMaxX before this glyph is counted.
                        // curLine is then nulled so the line is not added a second time after the
                        // loop.
                        curLine.Bounds = new Rect(curMinX, boundsMinY, curMaxX - curMinX, boundsMaxY - boundsMinY);
                        lines.Add(curLine);
                        curLine = null;

                        break;
                    }
                }
            }

            // Save break status
            if (br == FLineBreakStatus.AllowBreak)
            {
                // Only letters that reach this point can become break points; skipped letters
                // never do.
                lastBreakIndex = i;
            }

            // Sometimes our width comes in at 0 for certain line types when it shouldn't...
            // This forces us to update that.  No idea why it happens!
            if (curRect.width == 0f)
            {
                curRect.width = curInfo.xadvance;
            }

            // Both the quad and the pen position after its advance widen the line's bounds, so a
            // trailing advance counts toward the line's width.
            curQuad.rect = curRect;
            curLine.AddLetterQuad(span.Atlas, color, curQuad.shader, curQuad);

            curMinX = Math.Min(curMinX, curRect.xMin);
            curMaxX = Math.Max(curMaxX, curRect.xMax);

            // Advance...
            curX += curInfo.xadvance * spanFont.mDynamicSpacingMult * toOriginalFontSize;

            curMaxX = Math.Max(curMaxX, curX);


            prevChar = curChar;
        }

        // Adds the last unfinished line, unless a clip already saved it or it holds no characters.
        if (curLine != null && curLine.HasAnyCharacters)
        {
            curLine.Bounds = new Rect(curMinX, boundsMinY, curMaxX - curMinX, boundsMaxY - boundsMinY);
            lines.Add(curLine);
        }

        // Now go though each line and inflate the width and height to take trailing offsets into account...

        if (baseFont.mIsDynamic)
        {
            for (int i = 0; i < lines.Count; ++i)
            {
                curLine = lines[i];

                float w = curLine.Bounds.width;
                float h = curLine.Bounds.height;

                Vector3 typeSpacing;
                // The z component of the per-size typesetting vector widens each line's bounds to
                // cover trailing offsets.
                if (baseFont.TryGetTypesettingOffsetsBySize(dynamicFontSize, out typeSpacing))
                {
                    w += typeSpacing.z;
                }

                curLine.Bounds = new Rect(curLine.Bounds.x, curLine.Bounds.y, w, h);
            }
        }

        // Spline handling...
        if (textParams.Spline != null)
        {
            // The spline's horizontal span is used to map glyph centers to a parameter t.
            float distance = textParams.Spline.GetLastKey().x - textParams.Spline.GetFirstKey().x;

            for (int l = 0; l < lines.Count; l++)
            {
                curLine = lines[l];

                curMinX = curLine.Bounds.xMin;
                curMaxX = curLine.Bounds.xMax;
                curMinX = -0.5f * (distance - (curMaxX - curMinX));

                for (int i = 0; i < curLine.LetterQuadGroups.Count; i++)
                {
                    var curGroup = curLine.LetterQuadGroups[i];

                    for (int j = 0; j < curGroup.Quads.Count; j++)
                    {
                        FLetterQuad curQuad = curGroup.Quads[j];

                        if (curQuad == null)
                        {
                            continue;
                        }

                        float t = (curQuad.rect.center.x - curMinX) / distance;
                        Vector2 p = textParams.Spline.Evaluate(t);


                        // Each quad is raised or lowered by the curve height at its center, and
                        // its rotation is the tangent angle in radians.
                        curQuad.rect.y += p.y;

                        Vector2 tang = textParams.Spline.EvaluateTangent(t);
                        curQuad.rotation = Mathf.Atan2(tang.y, tang.x);
                    }
                }
            }
        }


        return lines;
    }

    /// <summary>
    /// Returns true only when fallback is enabled in the configuration and the base font does not
    /// have the character.
    /// </summary>
    private static bool ShouldFontFallback(char letter, FFont baseFont)
    {
        // config
        if (FConfigCore.DynamicFontsFallback == false)
        {
            return false;
        }

        // character is in the font.

        if (!baseFont.HasCharacter(letter))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Maps the wrapped markup text to its cached entry and is used for lookups. mMemoizedXMLList
    /// holds the same entries in recency order for eviction.
    /// </summary>
    private static Dictionary<string, XMLCacheEntry> mMemoizedXML = new Dictionary<string, XMLCacheEntry>();
    private static LinkedList<XMLCacheEntry> mMemoizedXMLList = new LinkedList<XMLCacheEntry>();

    /// <summary>
    /// Holds the key as well as the document, so evicting a list node can also remove its
    /// dictionary entry.
    /// </summary>
    class XMLCacheEntry
    {

        public string TextKey;
        public System.Xml.XmlDocument XmlDoc;

        public XMLCacheEntry(string textKey, System.Xml.XmlDocument xmlDoc)
        {
            TextKey = textKey;
            XmlDoc = xmlDoc;
        }
    }
    private static bool LoggedUnavailableCharError = false;
}

/// <summary>
/// Preset touch keyboard settings. The private setters mean only the static constructor assigns the
/// presets, and because this is a struct, reading a preset gives a copy, so editing that copy
/// leaves the preset unchanged.
/// </summary>
public struct FKeyboardOptions
{
    public static FKeyboardOptions Default { get; private set; }

    public static FKeyboardOptions DefaultNoAutocorrect { get; private set; }

    public static FKeyboardOptions DefaultEmail { get; private set; }

    public static FKeyboardOptions DefaultPassword { get; private set; }

    public static FKeyboardOptions DefaultSocial { get; private set; }

    public static FKeyboardOptions DefaultPhonePad { get; private set; }

    public TouchScreenKeyboardType KeyboardType;
    public bool Secure;
    public bool Multiline;
    public bool Autocorrect;

    /// <summary>
    /// All presets are single-line. Only Default turns on autocorrect, only DefaultPassword is
    /// secure, and the rest differ only in keyboard type.
    /// </summary>
    static FKeyboardOptions()
    {
        Default = new FKeyboardOptions
        {
            KeyboardType = TouchScreenKeyboardType.Default,
            Secure = false,
            Multiline = false,
            Autocorrect = true
        };
        DefaultNoAutocorrect = new FKeyboardOptions
        {
            KeyboardType = TouchScreenKeyboardType.Default,
            Secure = false,
            Multiline = false,
            Autocorrect = false
        };
        DefaultEmail = new FKeyboardOptions
        {
            KeyboardType = TouchScreenKeyboardType.EmailAddress,
            Secure = false,
            Multiline = false,
            Autocorrect = false
        };
        DefaultPassword = new FKeyboardOptions
        {
            KeyboardType = TouchScreenKeyboardType.Default,
            Secure = true,
            Multiline = false,
            Autocorrect = false
        };
        DefaultSocial = new FKeyboardOptions
        {
            KeyboardType = TouchScreenKeyboardType.Twitter,
            Secure = false,
            Multiline = false,
            Autocorrect = false
        };
        DefaultPhonePad = new FKeyboardOptions
        {
            KeyboardType = TouchScreenKeyboardType.PhonePad,
            Secure = false,
            Multiline = false,
            Autocorrect = false
        };
    }
}
