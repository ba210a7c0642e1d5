/*
 * Converts an XpressLink2 parameter string into a dictionary keyed by uppercase names. The input
 * is either space-separated "/NAME:value" tokens or an XML request rooted at XLINKEMVREQUEST or
 * REQUEST. GetParameters first swaps any <TEXT> or <PPDXMLINPUT> block for a placeholder so its
 * content survives splitting, then stores the XML decision and the parsed document in the static
 * _paramStringIsXml and _doc. ParseParamsToList and ParseDocToList read that state, and
 * ParseDocToList flattens known elements into the same tokens, records the root name in
 * LibraryManager.Results and clears _doc. Tokens are then validated and special fields are
 * truncated, combined, renamed or decrypted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Common.Utilities;
using Common.Utilities.Utilities;

namespace VelraLio.XpressLink2.Helper
{
    internal static class XpressLinkParameterParsing
    {
        private static List<string> _xl2FieldList;

        private static XmlUtilities _xmlUtils = new XmlUtilities();

        private static XDocument _doc = new XDocument();

        /// <summary>
        /// Set by GetParameters and read by ParseParamsToList to choose between flattening XML and
        /// splitting on spaces.
        /// </summary>
        private static bool _paramStringIsXml = false;

        public static Dictionary<string, string> GetParameters(string parameters)
        {
            if (string.IsNullOrWhiteSpace(parameters))
            {
                return new Dictionary<string, string>();
            }

            // Case-insensitive keys make a name repeated in any case count as a duplicate while
            // parsing.
            var retVal = new Dictionary<string, string>(System.StringComparer
                                                               .InvariantCultureIgnoreCase);
            var returnAddress = new StringBuilder();
            var returnLineItems = new StringBuilder();
            var copyLabel = new StringBuilder();
            var policyLines = new StringBuilder();
            var textBlock = "";
            var textBlockXml = "";

            // Temporarily make the text block a simple token
            var begin = parameters.IndexOf("<TEXT>", StringComparison.Ordinal);
            var end = parameters.IndexOf("</TEXT>", StringComparison.Ordinal);
            if (begin > -1 && end > begin)
            {
                // Adding 7 for "</TEXT>" makes the block include its closing tag: for
                // "<TEXT>ab</TEXT>" at index 0, end is 8 and all 15 characters are taken.
                textBlock = parameters.Substring(begin, (end - begin) + 7);
                parameters = parameters.Replace(textBlock, "@!#$TEXT_BLOCK$#!@");
            }

            begin = parameters.IndexOf("<PPDXMLINPUT>", StringComparison.Ordinal);
            end = parameters.IndexOf("</PPDXMLINPUT>", StringComparison.Ordinal);
            if (begin > -1 && end > begin)
            {
                // The extra 14 is the length of "</PPDXMLINPUT>".
                textBlockXml = parameters.Substring(begin, (end - begin) + 14);
                parameters = parameters.Replace(textBlockXml, "@!#$TEXT_BLOCK_XML$#!@");
            }

            _paramStringIsXml = _xmlUtils.StringIsXml(parameters, ref _doc);
            if (_paramStringIsXml)
            {
                // The placeholders replaced the tags too, so for XML they are wrapped back in
                // their elements and the document is parsed again with the placeholder as element
                // text.
                parameters = parameters.Replace("@!#$TEXT_BLOCK$#!@", "<TEXT>@!#$TEXT_BLOCK$#!@</TEXT>")
                                       .Replace("@!#$TEXT_BLOCK_XML$#!@", "<PPDXMLINPUT>@!#$TEXT_BLOCK_XML$#!@</PPDXMLINPUT>");
                _xmlUtils.StringIsXml(parameters, ref _doc);
            }

            foreach (var parameter in ParseParamsToList(parameters))
            {

                // Cannot have a blank parameter
                if (string.IsNullOrWhiteSpace(parameter))
                {
                    EventLogger.Log.LogWarning("Input parameter contains a blank parameter.");
                    continue;
                }

                // Split the parameter name and value
                var parameterName = Utility.Before(parameter, ":").Trim("\" ".ToCharArray());
                var parameterValue = Utility.After(parameter, ":").Trim("\" ".ToCharArray());

                //Convert Parameter Value
                if (parameterValue != null)
                {
                    parameterValue = StringUtilities.ConvertStringCharactersFromCustomEscape(parameterValue);
                }

                // Validate the parameter
                if (!parameterName.StartsWith("/"))
                {
                    EventLogger.Log.LogWarning("Invalid parameter " + parameterName);
                    continue;
                }

                // Remove slash
                parameterName = parameterName.Substring(1, parameterName.Length - 1).ToUpper();

                //Handle split up Return Addresses
                if (parameterName != "" && !retVal.ContainsKey(parameterName))
                {
                    if (parameterName == "RECEIPTADDRESS")
                    {
                        // Address, copy label and policy lines are cut to 40 characters, while
                        // line items are kept whole.
                        returnAddress.AppendLine(parameterValue.Length > 40 ? parameterValue.Substring(0, 40) : parameterValue);
                        continue;
                    }

                    if (parameterName == "RECEIPTLINEITEMS")
                    {
                        returnLineItems.AppendLine(parameterValue);
                        continue;
                    }

                    if (parameterName == "RECEIPTCOPYLABEL")
                    {
                        copyLabel.AppendLine(parameterValue.Length > 40 ? parameterValue.Substring(0, 40) : parameterValue);
                        continue;
                    }

                    if (parameterName == "RECEIPTPOLICY")
                    {
                        policyLines.AppendLine(parameterValue.Length > 40 ? parameterValue.Substring(0, 40) : parameterValue);
                        continue;
                    }
                    // Xpresslink2 will store first "receiptcardholdername" which is found, other will be discarded.
                    if (parameterName == "RECEIPTCARDHOLDERNAME")
                    {
                        // The first cardholder name is kept, cut to 26 characters. Once it is
                        // added, later ones reach the repeat warning.
                        if (!retVal.ContainsKey("RECEIPTCARDHOLDERNAME"))
                            retVal.Add("RECEIPTCARDHOLDERNAME", parameterValue.Length > 26 ? parameterValue.Substring(0, 26) : parameterValue);

                        continue;
                    }

                    // If we have a customurl, which is used by clients to override the final destination URL add a special client_ prefix preventing change via the actual Url parameter
                    if (parameterName == "CUSTOMURL")
                    {
                        // Stored under CLIENT_CUSTOMURL, so a plain URL parameter cannot replace
                        // it. CUSTOMURL itself is never added, so repeats are caught here.
                        if (!retVal.ContainsKey("CLIENT_CUSTOMURL"))
                            retVal.Add("CLIENT_CUSTOMURL", parameterValue);
                        else
                            EventLogger.Log.LogWarning("Repeated Field ignored: " + parameterName);
                        continue;
                    }
                    if (parameterName == "ZIP" || parameterName == "DESTINATIONZIP")
                    {
                        #region remove zipcode format
                        // Dashes are removed, so "12345-6789" becomes "123456789".
                        retVal.Add(parameterName, parameterValue.Replace("-", ""));
                        continue;
                        #endregion
                    }
                    if (parameterName.ToUpper() == "DEBUGRETURNPROCESSORTRANSACTION")
                    {
                        // An empty value counts as true, and the flag is stored as "True" or
                        // "False".
                        var flag = Utility.StringToBool(parameterValue) || parameterValue == "";
                        retVal.Add("DEBUGRETURNPROCESSORTRANSACTION", flag.ToString());
                        continue;
                    }

                    // If the parameter is the text block add it back to the dictionary with it's original value
                    if (parameterValue.Trim() == "@!#$TEXT_BLOCK$#!@")
                    {
                        // Strips the 6-character opening tag and the 7-character closing tag:
                        // "<TEXT>ab</TEXT>" has length 15, and Substring(6, 2) gives "ab".
                        retVal.Add(parameterName, textBlock.Substring(6, textBlock.Length - 13));
                        continue;
                    }

                    // If the parameter is the text block xml add it back to the dictionary with it's original value
                    if (parameterValue.Trim() == "@!#$TEXT_BLOCK_XML$#!@")
                    {
                        // 13 is the length of "<PPDXMLINPUT>" and 27 the length of both tags
                        // together.
                        retVal.Add(parameterName, textBlockXml.Substring(13, textBlockXml.Length - 27));
                        continue;
                    }

                    #region decrypt parameter values
                    if (parameterName == "APPLICATIONNAME" || parameterName == "APPLICATIONPASSWORD" ||
                        parameterName == "APPLICATIONVERSION")
                    {
                        // These three values are stored after decryption with the key from
                        // XlConstants, and the decryption call's message output is ignored.
                        using (var util = new EncryptionUtilities())
                        {
                            string msg = null;
                            retVal.Add(parameterName,util.DecryptStringWithPassPhraseAes256(parameterValue, XlConstants.ReturnXl2EncryptionKey(),out msg));
                        }
                        continue;
                    }
                    #endregion

                    // Add the parameter to the dictionary
                    retVal.Add(parameterName, parameterValue);
                }
                // If parameter name is in dictionary
                else if (parameterName != "" && retVal.ContainsKey(parameterName))
                {
                    // The duplicate is dropped with a warning, so the first value wins.
                    EventLogger.Log.LogWarning("Repeated Field ignored: " + parameterName);
                }
            }
            // Add memebers for the multiple address lines
            if (returnAddress.Length > 0)
                retVal.Add("RECEIPTADDRESS", returnAddress.ToString());
            if (returnLineItems.Length > 0)
                retVal.Add("RECEIPTLINEITEMS", returnLineItems.ToString());
            if (copyLabel.Length > 0)
                retVal.Add("RECEIPTCOPYLABEL", copyLabel.ToString());
            if (policyLines.Length > 0)
                retVal.Add("RECEIPTPOLICY", policyLines.ToString());

            // Keys are already uppercase, so this copy mainly gives the result the default
            // case-sensitive comparer.
            var uppercaseDictionary = new Dictionary<string, string>();
            // Force all field names to uppercase for interoperability.
            foreach (var kv in retVal)
            {
                uppercaseDictionary.Add(kv.Key.ToUpper(), kv.Value);
            }

            return uppercaseDictionary;
        }

        private static List<string> ParseParamsToList(string parameters)
        {
            if (_paramStringIsXml)
            {
                return ParseDocToList();
            }
            return Utility.SplitOnSpace(parameters);
        }

        private static List<string> ParseXl2XmlToList(string parameters)
        {
            if (!_xmlUtils.StringIsXml(parameters, ref _doc))
            {
                return new List<string>();
            }
            return ParseDocToList();
        }

        private static List<string> ParseDocToList()
        {
            var retVal = new List<string>();
            // Only roots named XLINKEMVREQUEST or REQUEST, in any case, are flattened; any other
            // root yields an empty list.
            if (_doc.Root.Name.ToString().ToUpper() == "XLINKEMVREQUEST" || _doc.Root.Name.ToString().ToUpper() == "REQUEST")
            {
                LibraryManager.Results.RequestRootElementName = _doc.Root.Name.ToString().ToUpper();
                AddElementsToList(_doc.Root, retVal);
            }
            // Because _doc is cleared here, each flattening needs a fresh parse first.
            _doc = null;
            return retVal;
        }

        /// <summary>
        /// Emits tokens only for elements whose uppercased name is in Xl2FieldList. Unlisted
        /// elements are skipped together with their children.
        /// </summary>
        private static void AddElementsToList(XContainer container, ICollection<string> list)
        {
            foreach (var e in container.Elements())
            {
                if (Xl2FieldList.Contains(e.Name.ToString().ToUpper()))
                {
                    // The value is the element's first direct text node, trimmed. When that is
                    // empty and the first child element is not a known field, the child's
                    // serialized XML becomes the value.
                    var value = (e.Nodes().OfType<XText>().FirstOrDefault() ?? new XText("")).Value.Trim();
                    if (string.IsNullOrWhiteSpace(value) && e.HasElements && !Xl2FieldList.Contains(e.Elements().FirstOrDefault().Name.ToString().ToUpper()))
                    {
                        value = e.Elements().FirstOrDefault().ToString().Trim();
                    }
                    // An element without a value gives a bare "/Name" token. The name keeps its
                    // XML case until GetParameters uppercases it.
                    list.Add("/" + e.Name + (string.IsNullOrWhiteSpace(value) ? "" : ":" + value));
                    if (e.HasElements)
                    {
                        AddElementsToList(e,list);
                    }
                }
            }
        }

        /// <summary>
        /// Built from the values of the public fields of XLParam and XLParamTranType, read through
        /// GetValue(null), and rebuilt whenever the cache is null or empty. Entries are compared as
        /// stored against uppercased element names.
        /// </summary>
        private static List<string> Xl2FieldList
        {
            get
            {
                if (_xl2FieldList == null || _xl2FieldList.Count == 0)
                {
                    _xl2FieldList = new List<string>();
                    Type xLParam = typeof(XLParam);
                    Type xLParamTranType = typeof(XLParamTranType);
                    FieldInfo[] paramInfoFields = xLParam.GetFields();
                    FieldInfo[] tranTypeInfoFields = xLParamTranType.GetFields();
                    foreach (var fieldInfo in paramInfoFields)
                    {
                        _xl2FieldList.Add(fieldInfo.GetValue(null).ToString());
                    }
                    foreach (var fieldInfo in tranTypeInfoFields)
                    {
                        _xl2FieldList.Add(fieldInfo.GetValue(null).ToString());
                    }
                }
                return _xl2FieldList;
            }
        }
    }
}
