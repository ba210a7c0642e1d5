/*
 * Turns a small subset of HTML into display lines of limited width, with the formatting tags left
 * inline in each line. ParseText runs a fixed chain of stages over the shared Lines list: it
 * splits at HR, BR, CENTER and DIV tags, word-wraps on visible characters, re-opens unclosed
 * formatting tags on a later line, then deletes blank lines and lines that start with a bare HR or
 * BR tag. Each stage reports failure by returning false, and the chain stops at the first failure.
 * GetNextTag and CountOccurances do the tag scanning, while GetNextTextBlock and SetFontProperty
 * read a line's text together with its bold, underline, strike, color, alignment and rule
 * settings.
 */
using System;
using System.Collections.Generic;

namespace VelraLio.Hardware.PinPad.Helper
{
    internal class HtmlParser
    {
        /// <summary>
        /// Alignment a text block gets from CENTER and DIV ALIGN tags or from an HR tag's ALIGN
        /// attribute in SetFontProperty; Left is the default a block starts with.
        /// </summary>
        public enum HorizontalAlign
        {
            Left,
            Right,
            Center
        }
        /// <summary>
        /// SetFontProperty assigns every value here except White and Unknown, and Black is the
        /// default a text block starts with.
        /// </summary>
        public enum HtmlColor
        {
            Black,
            Blue,
            Gray,
            Green,
            Red,
            Silver,
            Navy,
            Yellow,
            Maroon,
            Teal,
            Purple,
            White,
            Unknown
        }

        /// <summary>
        /// Formatting state of one text block as GetNextTextBlock builds it: it starts from
        /// defaults (not bold, Black, Left, no line, LineWidth 100, LineSize 1), and each tag read
        /// before the block changes it through SetFontProperty.
        /// </summary>
        public struct TextProperties
        {
            public bool Bold;
            public bool Underline;
            public bool Strikeout;
            public HtmlColor Color;
            public HorizontalAlign Align;
            public bool Line;            // single solid line spanning x% of display
            /// <summary>
            /// SetFontProperty fills this from an HR tag's WIDTH value after stripping quotes and
            /// '%', and falls back to 100 when the value does not parse.
            /// </summary>
            public int LineWidth;    // pixels
            /// <summary>
            /// Taken from an HR tag's SIZE value with quotes removed, falling back to 1 when it
            /// does not parse.
            /// </summary>
            public int LineSize;     // percentage
            public string Text;
        }

        /// <summary>
        /// Working copy of the input; BreakTextIntoLines cuts text off its front as each line is
        /// emitted, so after parsing it holds only the last piece.
        /// </summary>
        private string _rawText;
        /// <summary>
        /// Set from a CustomOption Line tag while lines are broken out; ParseText does not reset
        /// it, so without such a tag it keeps the constructor's 1 or the value from an earlier
        /// parse.
        /// </summary>
        public int SpecificLine;
        /// <summary>
        /// Visible-character limit for WordWrapLongLines; characters between '&lt;' and '&gt;' do
        /// not count toward it.
        /// </summary>
        public int MaxLineCharacters;
        /// <summary>
        /// Result of ParseText, each entry one display line with its HTML tags still inline;
        /// WordWrapLongLines assigns a new list instance here, so a reference taken before a parse
        /// does not see its result.
        /// </summary>
        public List<string> Lines;

        public HtmlParser()
        {
            Lines = new List<string>();
            MaxLineCharacters = 39;
            SpecificLine = 1;
        }

        /// <summary>
        /// Runs the stages in a fixed order, each working on the Lines that the stage before it
        /// left: wrapping works on the split blocks, tag carrying works on the wrapped lines, and
        /// the deletions come last. Returns false on a null input, because Replace throws and the
        /// exception is caught, or when any stage fails; Lines may then hold a partial result.
        /// </summary>
        public bool ParseText(string sText)
        {
            bool status = true;
            try
            {
                // strip any carriage returns or line feeds in the input HTML text
                _rawText = sText;
                // Newlines are removed, not turned into spaces, so the input's own line breaks
                // never split a display line; only the tags handled in BreakTextIntoLines and the
                // word wrap do.
                _rawText = _rawText.Replace("\n", "");
                _rawText = _rawText.Replace("\r", "");

                // BreakTextIntoLines only appends, so clearing here keeps lines from an earlier
                // parse out of the result.
                Lines.Clear();
                status = BreakTextIntoLines();	        // LINES:   convert _rawText into Lines[] of <B> </B>, <U> <center> etc
                if (status)
                    status = WordWrapLongLines();		// LINES:   convert Lines[] looking for long lines needing wordwrap
                if (status)
                    status = CarryOverTagsToBeginningOfLines();	// ADJUST:  adjust Lines[] looking for <center> </center> etc only on one line
                if (status)
                    status = DeleteBlankLines();		// CLEAN:   delete blank lines out of the Lines[]
                if (status)
                    status = DeleteLinesWithFormattingAndNotText();	// CLEAN:   delete lines with only formatting in them
                return status;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Splits _rawText into Lines at block-level tags by repeatedly asking GetNextTag for the
        /// next tag from startPos. Each time a line is emitted, the consumed text is cut off the
        /// front of _rawText and scanning restarts at 0; inline tags such as B or FONT are only
        /// stepped over. Example: "Hi&lt;BR&gt;There&lt;HR&gt;" gives "Hi&lt;BR&gt;", "There",
        /// "&lt;HR&gt;" and a final empty line; the empty line and the "&lt;HR&gt;" line are
        /// removed by the later cleanup stages.
        /// </summary>
        private bool BreakTextIntoLines()
        {
            // HTML definitions: http://www.w3schools.com/tags/tag_center.asp
            try
            {
                int startPos = 0;
                int nTagStart, nTagStop;
                string tag;
                // The loop also ends when GetNextTag collects no tag text, which includes an empty
                // "<>", so nothing after such a pair is scanned for tags.
                while (GetNextTag(_rawText, startPos, out tag, out nTagStart, out nTagStop))
                {
                    // A '<' with no closing '>' after it is no tag: the rest stays as the last line.
                    if (nTagStop < nTagStart)
                        break;
                    // Matches any tag whose text, as GetNextTag returns it, begins with HR, with
                    // or without attributes; text before it becomes one line and the tag alone
                    // another, so a rule never shares a line with text.
                    if (tag.ToUpper().IndexOf("HR", StringComparison.Ordinal) == 0)          // this applies a graphical line - print existing line then this line
                    {
                        if (nTagStart > 0)
                            Lines.Add(_rawText.Substring(0, nTagStart).TrimEnd());
                        // The length nTagStop - nTagStart + 1 takes in both brackets; for example,
                        // a tag at positions 5 to 8 gives the four characters "<HR>".
                        string hrTag = _rawText.Substring(nTagStart, nTagStop - nTagStart + 1).TrimEnd();
                        Lines.Add(hrTag);
                        _rawText = _rawText.Substring(nTagStop + 1);
                        startPos = 0;
                    }
                    else if (tag.ToUpper() == "CENTER" || tag.ToUpper().IndexOf("DIV ALIGN", StringComparison.Ordinal) >= 0)            // this applies <CENTER> or <DIV ALIGN="CENTER"> - print existing block
                    {
                        // An opening CENTER tag, or any tag containing DIV ALIGN whatever its
                        // value, starts a new line: text before it is flushed, the tag stays at
                        // the front of _rawText, and startPos is set just past it. For
                        // "ab<CENTER>", the text is cut to "<CENTER>" and scanning resumes at 9 -
                        // 2 + 1 = 8.
                        if (nTagStart > 0)
                            Lines.Add(_rawText.Substring(0, nTagStart).TrimEnd());
                        _rawText = _rawText.Substring(nTagStart);	// this keeps the formatting tag
                        startPos = nTagStop - nTagStart + 1;
                    }
                    else if (tag.ToUpper() == "/CENTER" || tag.ToUpper() == "/DIV" || tag.ToUpper() == "BR")            // this /CENTER - print existing block and this formatting empty block
                    {
                        // Closing CENTER or DIV and BR end the current line: everything up to and
                        // including the tag becomes one line, so a closing tag stays with the text
                        // it closes.
                        Lines.Add(_rawText.Substring(0, nTagStop + 1).TrimEnd());	        // add this formatting tag
                        _rawText = _rawText.Substring(nTagStop + 1);
                        startPos = 0;
                    }
                    else if (tag.ToUpper().IndexOf("CUSTOMOPTION LINE=", StringComparison.Ordinal) >= 0)	// this is a special HTML: <CustomOption Line=004>
                    {
                        // Reads exactly three characters after the first '=' as the number, so
                        // "CUSTOMOPTION LINE=004" gives 4. A non-numeric value gives 0, and fewer
                        // than three characters make Substring throw, which fails the whole stage.
                        // The tag itself is left in the text.
                        if (!int.TryParse(tag.Substring((tag.ToUpper().IndexOf("=", StringComparison.Ordinal) + 1), 3), out SpecificLine))
                            SpecificLine = 0;
                        startPos = nTagStop + 1;
                    }
                    else
                    {
                        // Other tags, such as B, U or FONT, are stepped over and stay inside the
                        // current line.
                        if (nTagStop >= 0)
                            startPos = nTagStop + 1;
                        // just scanning - not breaking out anything
                    }
                }
                // Whatever follows the last line-breaking tag becomes the final line, even when it
                // is empty; DeleteBlankLines removes such a line later.
                Lines.Add(_rawText.TrimEnd());
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds Lines into a new list, copying short lines and splitting any line whose visible
        /// character count exceeds MaxLineCharacters at the last space seen. Characters between
        /// '&lt;' and '&gt;' are not counted, and tags are copied into whichever piece they fall
        /// in, so an opening tag is not repeated on the next piece; CarryOverTagsToBeginningOfLines
        /// deals with that afterwards.
        /// </summary>
        private bool WordWrapLongLines()
        {	// ----------------------------
            // word wrap long lines
            // ----------------------------
            var sTemp = new List<string>();
            try
            {		
                    for (int nLine = 0; nLine < Lines.Count; nLine++)
                    {
                        int nCharCount;
                        HorizontalAlign align;
                        // If counting throws, the count comes back 0 and the line is copied
                        // unwrapped.
                        GetCharCountAndAlign(nLine, out nCharCount, out align);
                        if (nCharCount > MaxLineCharacters)
                        {	// ok, we got a long line to worry about - loop thru it to the end
                            string sLine = Lines[nLine];
                            int nPos, nLinePos, nLastBreak;
                            bool bTag = false;
                            nCharCount = 0;
                            nLinePos = 0;
                            nLastBreak = 0;
                            for (nPos = 0; nPos < sLine.Length; nPos++)
                            {
                                // A split happens once more than MaxLineCharacters visible
                                // characters have been seen since the last split and a space lies
                                // after the current piece's start. With the default 39 and a
                                // tag-free line whose last space among its first 40 characters is
                                // at index 30, the check fires at index 40, emits characters 0 to
                                // 29, and restarts at 31, dropping the space. A piece with no
                                // space never splits, so a single word longer than the limit stays
                                // on one line.
                                if (nCharCount > MaxLineCharacters && (nLastBreak > nLinePos))
                                {	// add this segment and start the new one
                                    sTemp.Add(sLine.Substring(nLinePos, nLastBreak - nLinePos));
                                    nLastBreak++;
                                    nLinePos = nLastBreak;
                                    // The character at the new start is examined in this same
                                    // pass, before the loop's increment moves on.
                                    nPos = nLinePos;
                                    nCharCount = 0;
                                }
                                if (sLine[nPos] != '<' && sLine[nPos] != '>' && bTag == false)
                                {
                                    nCharCount++;
                                    if (sLine[nPos] == ' ')
                                    {
                                        nLastBreak = nPos;
                                    }
                                }
                                if (sLine[nPos] == '<')       // we are in a <tag>
                                    bTag = true;
                                else if (sLine[nPos] == '>')
                                    bTag = false;
                            }
                            // The remainder from the last split point to the end of the line is
                            // always emitted, even when it is short.
                            sTemp.Add(sLine.Substring(nLinePos, sLine.Length - nLinePos));
                        }
                        else
                        {
                            sTemp.Add(Lines[nLine]);
                        }
                    }
                
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                // Runs even after an exception, so on failure Lines holds only the lines handled
                // before the error, and ParseText stops with false.
                Lines = sTemp;
            }
            return true;
        }

        /// <summary>
        /// Goes through the lines in order and, for each known formatting pair, repeats an opening
        /// tag on a later line when this line opens it more often than it closes it. Because lines
        /// are handled front to back, a tag prepended to a later line is counted again when that
        /// line's turn comes. Pairs that share a closing tag, such as the FONT COLOR ones, are each
        /// compared against the total count of that closing tag in the line.
        /// </summary>
        private bool CarryOverTagsToBeginningOfLines()
        {
            try
            {
                for (int nLine = 0; nLine < Lines.Count; nLine++)
                {
                    // Each call that prepends to the same target line puts its tag in front of the
                    // ones already added, so a line that gets both CENTER and B ends up starting
                    // with "<B><CENTER>".
                    CarryOverTag("<CENTER>", "</CENTER>", nLine);
                    CarryOverTag("<DIV ALIGN=\"LEFT\">", "</DIV>", nLine);
                    CarryOverTag("<DIV ALIGN=\"CENTER\">", "</DIV>", nLine);
                    CarryOverTag("<DIV ALIGN=\"RIGHT\">", "</DIV>", nLine);
                    CarryOverTag("<B>", "</B>", nLine);
                    CarryOverTag("<U>", "</U>", nLine);
                    CarryOverTag("<STRIKE>", "</STRIKE>", nLine);
                    CarryOverTag("<FONT COLOR=\"BLACK\">", "</FONT>", nLine);
                    CarryOverTag("<FONT COLOR=\"BLUE\">", "</FONT>", nLine);
                    CarryOverTag("<FONT COLOR=\"GRAY\">", "</FONT>", nLine);
                    CarryOverTag("<FONT COLOR=\"GREEN\">", "</FONT>", nLine);
                    CarryOverTag("<FONT COLOR=\"RED\">", "</FONT>", nLine);
                    CarryOverTag("<FONT COLOR=\"SILVER\">", "</FONT>", nLine);
                    CarryOverTag("<FONT COLOR=\"NAVY\">", "</FONT>", nLine);
                    CarryOverTag("<FONT COLOR=\"YELLOW\">", "</FONT>", nLine);
                    CarryOverTag("<FONT COLOR=\"MAROON\">", "</FONT>", nLine);
                    CarryOverTag("<FONT COLOR=\"TEAL\">", "</FONT>", nLine);
                    CarryOverTag("<FONT COLOR=\"PURPLE\">", "</FONT>", nLine);
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts in the uppercased line, so lowercase input tags match too, and it prepends the
        /// uppercase tagStart once, however large the surplus of opening tags. The target is the
        /// next line if that is the last line; otherwise the scan moves forward to the first line
        /// that begins with "&lt;HR&gt;" or stops at the last line. For Lines "&lt;B&gt;a", "b",
        /// "c" and nLine 0, the scan passes "b" and stops at index 2, the last, so "c" becomes
        /// "&lt;B&gt;c". Nothing is prepended when nLine is already the last line.
        /// </summary>
        private void CarryOverTag(string tagStart, string tagStop, int nLine)
        {
            int tagStartCount, tagStopCount;
            int nTemp;
            tagStartCount = CountOccurances(Lines[nLine].ToUpper(), tagStart);
            tagStopCount = CountOccurances(Lines[nLine].ToUpper(), tagStop);
            if (tagStartCount > tagStopCount)
            {   // this line needs the formatting tag re-started on the next line(s) out of <HR> range
                nTemp = nLine + 1;
                if (nTemp < Lines.Count - 1)
                {
                    while (Lines[nTemp].ToUpper().IndexOf("<HR>", StringComparison.Ordinal) != 0)        // yes 0 for POS of <HR> at beginning of line
                    {
                        if (nTemp >= Lines.Count - 1)
                            break;
                        nTemp++;
                    }
                }
                if (nTemp < Lines.Count)
                {
                    Lines[nTemp] = tagStart + Lines[nTemp];
                }
            }
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift lines not yet visited; lines of only
        /// whitespace count as blank.
        /// </summary>
        private bool DeleteBlankLines()
        {
            try
            {
                for (int nLine = Lines.Count - 1; nLine >= 0; nLine--)
                {
                    if (Lines[nLine].Trim() == "")
                    {
                        Lines.RemoveAt(nLine);
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks backwards over the same list object as Lines and removes lines that begin with
        /// exactly "&lt;HR&gt;" or "&lt;BR&gt;" in any case, whatever follows them; an HR tag with
        /// attributes, such as "&lt;HR WIDTH=...&gt;", does not begin with "&lt;HR&gt;" and is
        /// kept.
        /// </summary>
        private bool DeleteLinesWithFormattingAndNotText()
        {
            try
            {
                var sLines = Lines;
                for (int nLine = sLines.Count - 1; nLine >= 0; nLine--)
                {
                    if (sLines[nLine].ToUpper().IndexOf("<HR>", StringComparison.Ordinal) == 0 ||     // yes ZERO for beginning of the line
                        sLines[nLine].ToUpper().IndexOf("<BR>", StringComparison.Ordinal) == 0)        // yes ZERO for beginning of the line
                    {
                        Lines.RemoveAt(nLine);
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads one run of visible text from line nLineNum starting at nStartPos, together with
        /// the formatting in effect for it. Tags are read from the start of the line, even before
        /// nStartPos, so formatting opened earlier still applies; text is collected only from
        /// nStartPos on and ends at the next '&lt;' once some text is held. For
        /// "&lt;CENTER&gt;Total" with nStartPos 1, the CENTER tag sets Align to Center and the
        /// block is "Total". Returns false and sets nStartPos to 0 when no text is found, and
        /// returns false at once when nStartPos is at or past the line's end.
        /// </summary>
        private bool GetNextTextBlock(int nLineNum, ref int nStartPos, out string text, out TextProperties font)
        {
            string sLine, textBlock;
            string fontTagString;
            bool fontTagsAreBeingDiscovered = false;
            int pos;
            text = "";
            fontTagString = "";
            textBlock = "";
            font = new TextProperties();
            font.Bold = false;
            font.Underline = false;
            font.Strikeout = false;
            font.Color = HtmlColor.Black;
            font.Align = HorizontalAlign.Left;
            font.Line = false;
            font.LineWidth = 100;
            font.LineSize = 1;
            font.Text = "";
            try
            {
                sLine = Lines[nLineNum];
                if (nStartPos >= sLine.Length)
                    return false;
                for (pos = 0; pos < sLine.Length; pos++)
                {
                    if (sLine[pos] != '<' && sLine[pos] != '>') // test the character being processed
                    {
                        if (fontTagsAreBeingDiscovered == true) // we are processing tags
                            fontTagString = fontTagString + sLine[pos];
                        else if (pos >= nStartPos)                // add char to block if beyond the startPos
                            textBlock = textBlock + sLine[pos];
                    }
                    if (sLine[pos] == '<')       // we are processing a <tag>
                    {
                        if (textBlock != "" && pos >= nStartPos)
                        {   // get out of here - this is the end of the block
                            break;
                        }
                        fontTagsAreBeingDiscovered = true;
                        fontTagString = "";
                    }
                    else if (sLine[pos] == '>')
                    {    // this is the end of the existing block - block actually started before '<'
                        fontTagsAreBeingDiscovered = false;
                        SetFontProperty(fontTagString.ToUpper(), ref font);
                        textBlock = "";
                    }
                }
                font.Text = textBlock;
                if (font.Text != "" && !String.IsNullOrEmpty(font.Text))
                {
                    nStartPos = pos + font.Text.Length;
                    return (pos + font.Text.Length) > 0;
                }
                else
                {
                    nStartPos = 0;
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Applies one tag, already uppercased and without its brackets, to font. Only exact
        /// matches of the strings below change anything, so a tag with extra spaces or other
        /// attributes is ignored, except that any remaining tag containing HR falls into the last
        /// branch. Earlier branches win, so a tag equal to one of them is never treated as HR.
        /// </summary>
        private static void SetFontProperty(string sTag, ref TextProperties font)
        {
            if (sTag == "B")
                font.Bold = true;
            else if (sTag == "\\B")
                font.Bold = false;
            else if (sTag == "U")
                font.Underline = true;
            else if (sTag == "\\U")
                font.Underline = false;
            else if (sTag == "STRIKE")
                font.Strikeout = true;
            else if (sTag == "\\STRIKE")
                font.Strikeout = false;

            else if (sTag == "FONT COLOR=\"BLACK\"")
                font.Color = HtmlColor.Black;
            else if (sTag == "FONT COLOR=\"BLUE\"")
                font.Color = HtmlColor.Blue;
            else if (sTag == "FONT COLOR=\"GRAY\"")
                font.Color = HtmlColor.Gray;
            else if (sTag == "FONT COLOR=\"GREEN\"")
                font.Color = HtmlColor.Green;
            else if (sTag == "FONT COLOR=\"RED\"")
                font.Color = HtmlColor.Red;
            else if (sTag == "FONT COLOR=\"SILVER\"")
                font.Color = HtmlColor.Silver;
            else if (sTag == "FONT COLOR=\"NAVY\"")
                font.Color = HtmlColor.Navy;
            else if (sTag == "FONT COLOR=\"YELLOW\"")
                font.Color = HtmlColor.Yellow;
            else if (sTag == "FONT COLOR=\"MAROON\"")
                font.Color = HtmlColor.Maroon;
            else if (sTag == "FONT COLOR=\"TEAL\"")
                font.Color = HtmlColor.Teal;
            else if (sTag == "FONT COLOR=\"PURPLE\"")
                font.Color = HtmlColor.Purple;
            else if (sTag == "\\FONT")
                font.Color = HtmlColor.Black;

            else if (sTag == "CENTER")
                font.Align = HorizontalAlign.Center;         //<CENTER>
            else if (sTag == "DIV ALIGN=\"CENTER\"")
                font.Align = HorizontalAlign.Center;         //<DIV ALIGN="CENTER">
            else if (sTag == "DIV ALIGN=\"RIGHT\"")
                font.Align = HorizontalAlign.Right;         //<DIV ALIGN="RIGHT">
            else if (sTag == "/CENTER")
                font.Align = HorizontalAlign.Left;         //</CENTER>
            else if (sTag == "DIV ALIGN=\"LEFT\"")        //<DIV ALIGN="LEFT">
                font.Align = HorizontalAlign.Left;
            else if (sTag == "/DIV")                       //</DIV>
                font.Align = HorizontalAlign.Left;

            // examples: <HR ALIGN="LEFT" WIDTH="60%" SIZE="1">  <HR> <ALIGN="RIGHT" WIDTH="60%" SIZE="1">
            else if (sTag.IndexOf("HR", StringComparison.Ordinal) >= 0)
            {
                // Any HR tag marks the block as a rule; the attributes below only refine it.
                font.Line = true;
                string sValue;
                // Searches the whole tag after removing "ALIGN=" and quotes, checking LEFT first,
                // then RIGHT, then CENTER; ALIGN="RIGHT" therefore gives Right.
                if (sTag.IndexOf("ALIGN=", StringComparison.Ordinal) >= 0)
                {
                    sValue = sTag.Replace("ALIGN=", "");
                    sValue = sValue.Replace("\"", "");
                    if (sValue.Contains("LEFT"))
                        font.Align = HorizontalAlign.Left;
                    else if (sValue.Contains("RIGHT"))
                        font.Align = HorizontalAlign.Right;
                    else if (sValue.Contains("CENTER"))
                        font.Align = HorizontalAlign.Center;
                }
                if (sTag.IndexOf("WIDTH=", StringComparison.Ordinal) >= 0)
                {
                    // Takes the text from WIDTH= up to the next space, so WIDTH="60%" SIZE="1"
                    // yields "60" and LineWidth 60; a value that does not parse falls back to 100.
                    sValue = sTag.Substring(sTag.IndexOf("WIDTH=", StringComparison.Ordinal)).Split(' ')[0];
                    sValue = sValue.Replace("WIDTH=", "");
                    sValue = sValue.Replace("\"", "");
                    sValue = sValue.Replace("%", "");
                    if (!int.TryParse(sValue, out font.LineWidth))
                        font.LineWidth = 100;
                }
                if (sTag.IndexOf("SIZE=", StringComparison.Ordinal) >= 0)
                {
                    // Uses the same token rule as WIDTH: SIZE="1" becomes 1, and an unparsable
                    // value resets to 1.
                    sValue = sTag.Substring(sTag.IndexOf("SIZE=", StringComparison.Ordinal)).Split(' ')[0];
                    sValue = sValue.Replace("SIZE=", "");
                    sValue = sValue.Replace("\"", "");
                    if (!int.TryParse(sValue, out font.LineSize))
                        font.LineSize = 1;
                }
            }
        }

        /// <summary>
        /// Given an html string - seek out next tag within the html string. 
        /// Tags consist of <tag or </tag surrounded by '<' and '>'. Note there may be any number of spaces
        /// between the < and > including in cases like <   tag > or <tag   >
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startPos"></param>
        /// <param name="tag"></param>
        /// <param name="nTagStart"></param>
        /// <param name="nTagStop"></param>
        /// <returns></returns>
        private static bool GetNextTag(string text, int startPos, out string tag, out int nTagStart, out int nTagStop)
        {
            string sLine, sTag;
            bool bLine = false;
            sTag = "";
            tag = "";
            nTagStart = nTagStop = -1;
            try
            {
                sLine = text;
                // Each '<' resets the collected text, so when several '<' come before a '>', the
                // tag is the text after the last one and nTagStart is its position. A '>' exactly
                // at startPos does not end the scan, and a '>' with no '<' before it sets nTagStop
                // without collecting anything.
                for (int nPos = startPos; nPos < sLine.Length; nPos++)
                {
                    if (sLine[nPos] != '<' && sLine[nPos] != '>' && bLine)
                    {
                        sTag = sTag + sLine[nPos];
                    }
                    else if (sLine[nPos] == '<')       // we are in a <tag>
                    {
                        nTagStart = nPos;
                        bLine = true;
                        sTag = "";
                    }
                    else if (sLine[nPos] == '>')
                    {
                        nTagStop = nPos;
                        bLine = false;
                        if (nPos != startPos)
                            break;
                    }
                }
                // The tag is uppercased but not trimmed, so "< B>" gives " B", which the exact
                // comparisons in BreakTextIntoLines and SetFontProperty do not match.
                tag = sTag.ToUpper();
                if (tag.Length > 0)
                    return true;
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Counts matches by cutting the text at the last character of each match and searching
        /// again, so "&lt;B&gt;x&lt;B&gt;" searched for "&lt;B&gt;" is cut to "&gt;x&lt;B&gt;",
        /// then to "&gt;", and gives 2. An empty searchText makes the cut index -1, Substring
        /// throws, and 0 is returned.
        /// </summary>
        private static int CountOccurances(string text, string searchText)
        {
            int nCount = 0;
            try
            {
                string sText = text;
                while (sText.IndexOf(searchText, StringComparison.Ordinal) != -1)
                {
                    nCount++;
                    int nStart = sText.IndexOf(searchText, StringComparison.Ordinal) + searchText.Length - 1;
                    sText = sText.Substring(nStart, sText.Length - nStart);
                }
            }
            catch (Exception ex)
            {
                return 0;
            }
            return nCount;
        }

        /// <summary>
        /// Counts characters outside '&lt;'...'&gt;' pairs, never the brackets themselves, so
        /// "&lt;B&gt;Total&lt;/B&gt;" counts 5, and an unclosed '&lt;' stops counting for the rest
        /// of the line. Alignment comes from the first text block GetNextTextBlock finds from
        /// position 1, and defaults to Left.
        /// </summary>
        private void GetCharCountAndAlign(int nLineNum, out int nCharCount, out HorizontalAlign align)
        {
            bool bLine = false;
            align = HorizontalAlign.Left;
            try
            {
                nCharCount = 0;
                string sLine = Lines[nLineNum];
                for (int nPos = 0; nPos < sLine.Length; nPos++)
                {
                    char c = sLine[nPos];
                    if (c != '<' && c != '>')
                    {
                        if (!bLine)
                            nCharCount++;
                    }
                    else if (c == '<')      // we are in a <tag>
                    {
                        bLine = true;
                    }
                    else if (c == '>')
                    {
                        bLine = false;
                    }
                }
                // get the first text block in this line and set alignment based on block
                int startPos = 1;
                string text;
                TextProperties font;
                if (GetNextTextBlock(nLineNum, ref startPos, out text, out font))
                    align = font.Align;
                else
                    align = HorizontalAlign.Left;

            }
            catch (Exception ex)
            {
                nCharCount = 0;
            }
        }
    }

}
