/*
 * Runs one XWeb account or receipt function from start to finish and turns the gateway's XML reply
 * into named entries in LibraryManager.Results. ExecuteFunction picks a concrete FunctionBase for
 * the requested type. It fills that object's shared fields and then its type-specific fields from
 * LibraryManager.Parameters, and sends it through ProcessFunction. Only when that exchange
 * succeeds does it pass the raw reply to ParseResponse. ParseResponse records the overall outcome
 * and then dispatches by function type to a parser that adds that function's fields, using
 * BuildDynamicFieldNames for numbered lists. Several DEBUG parameters can replay, save or force
 * failure of the gateway exchange; the device and transaction overrides return fixed refusals.
 */
namespace VelraLio.XpressLink2.Handlers.Functions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using global::Common.Utilities;
    using global::Common.Utilities.Security.Data;
    using VelraLio.Hardware.PinPad.Devices;
    using VelraLio.Hardware.PinPad.Helper;
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using VelraLio.Transactions.XWeb.Functions;
    using VelraLio.XpressLink2.Helper;
    using VelraLio.XpressLink2.Handlers.Common;

    /// <summary>
    /// Handler for XWeb functions that need no card or pin pad. Apart from what the base class
    /// holds, its only working state is the debug file prefix, which ExecuteFunction sets and
    /// ProcessFunction reads.
    /// </summary>
    class FunctionHandler : BaseHandler
    {
        /// <summary>
        /// Returns Success only when a function was built, its fields were assigned and
        /// ProcessFunction reported success. The steps must run in this order, because each one
        /// needs the object the previous step produced or filled.
        /// </summary>
        public override InternalTransactionResult ExecuteFunction(XWebFunctionType functionType)
        {
            // The prefix is read again on every call. A missing or blank DEBUGSAVEDFILEPREFIX
            // resets it to empty, so a prefix from an earlier call is not reused. For example, the
            // prefix "run1_" makes the saved response file "run1_SavedResponse.txt".
            if (LibraryManager.Parameters.ContainsKey("DEBUGSAVEDFILEPREFIX") && !string.IsNullOrWhiteSpace(LibraryManager.Parameters["DEBUGSAVEDFILEPREFIX"]))
            {
                _debugFilePrefix = LibraryManager.Parameters["DEBUGSAVEDFILEPREFIX"];
            }
            else
            {
                _debugFilePrefix = "";
            }

            try
            {
                FunctionBase function;
                // GetFunction fails for any type without a case in its switch. Nothing is added to
                // Results on that path, so the caller gets Failure with no message from this
                // method.
                if (this.GetFunction(functionType, out function) != InternalTransactionResult.Success)
                {
                    return InternalTransactionResult.Failure;
                }

                if (function == null)
                {
                    return InternalTransactionResult.Failure;
                }

                // Shared fields are assigned before type-specific ones, so a type-specific key
                // aimed at the same field is applied last. Both passes, as written, return Success
                // on every path.
                InternalTransactionResult result = this.AssignFunctionBaseFields(function);
                if (result != InternalTransactionResult.Success)
                {
                    return result;
                }

                result = this.AssignFunctionSpecificFields(function);
                if (result != InternalTransactionResult.Success)
                {
                    return result;
                }

                string output;
                // When processing fails, parsing is skipped and the method falls through to the
                // final Failure; the text left in output is not parsed.
                bool processResult = this.ProcessFunction(function, out output);
                if (processResult)
                {
                    // Success is returned after parsing even when the reply carried a failing
                    // response code, so callers must read RESULT to tell the outcome; a rejected
                    // request still yields Success here with RESULT 4.
                    this.ParseResponse(function, output);
                    return InternalTransactionResult.Success;
                }
            }
            catch (System.Exception ex)
            {
                // In secure debug mode the full exception text, including the stack trace, is
                // appended to the message; otherwise only the exception message is reported.
                // Exceptions raised while parsing do not reach this handler, because ParseResponse
                // catches its own.
                if (global::Common.Utilities.Settings.Mode.isDebugSecure)
                {
                    LibraryManager.Results.AddResult("RESULTMSG", "Exception: " + ex.Message + System.Environment.NewLine + ex.ToString());
                }
                else
                {
                    LibraryManager.Results.AddResult("RESULTMSG", "Exception: " + ex.Message);
                }                
            }

            // Reached when ProcessFunction returns false or an exception was caught above.
            return InternalTransactionResult.Failure;
        }

        /// <summary>
        /// The about and help calls only report success for Function and add no other results.
        /// </summary>
        public static void ShowAboutMenu()
        {
            LibraryManager.Results.ReportSuccess("Function", "Success");
        }

        public static void ShowHelpMenu()
        {
            LibraryManager.Results.ReportSuccess("Function", "Success");
        }

        internal static void GetCurrentUserRcmPort()
        {
            // Reads a user-scoped setting and reports it as RCMPORT. Success is then reported
            // without any check on the value that came back.
            string x = global::Common.Utilities.Settings.SettingsAccess.Settings.Read(@"Software\TelriLin\RCM\CurrentUserPort", global::Common.Utilities.Settings.SettingScope.User);
            LibraryManager.Results.AddResult("RCMPORT", x);
            LibraryManager.Results.ReportSuccess("Function", "Success");
        }

        #region Private Functions
        /// <summary>
        /// Maps each of the ten supported XWebFunctionType values to a new function object bound to
        /// this handler's Processor.
        /// </summary>
        private InternalTransactionResult GetFunction(XWebFunctionType functionType, out FunctionBase function)
        {
            switch (functionType)
            {
                case XWebFunctionType.EmailUserId:
                    function = new EmailUserId(this.Processor);
                    break;
                case XWebFunctionType.GetReceipt:
                    function = new GetReceipt(this.Processor);
                    break;
                case XWebFunctionType.GetReceiptIds:
                    function = new GetReceiptIds(this.Processor);
                    break;
                case XWebFunctionType.GetSecurityQuestions:
                    function = new GetSecurityQuestions(this.Processor);
                    break;
                case XWebFunctionType.OfflineProcessingAgreement:
                    function = new OfflineProcessignAgreement(this.Processor);
                    break;
                case XWebFunctionType.QueryUser:
                    function = new QueryUser(this.Processor);
                    break;
                case XWebFunctionType.ResetPassword:
                    function = new ResetPassword(this.Processor);
                    break;
                case XWebFunctionType.SetCompanyNickname:
                    function = new SetCompanyNickname(this.Processor);
                    break;
                case XWebFunctionType.SetTerminalNickname:
                    function = new SetTerminalNickname(this.Processor);
                    break;
                case XWebFunctionType.UpdateUserCredentials:
                    function = new UpdateUserCredentials(this.Processor);
                    break;

                // Every other enum value ends here: function is set to null and Failure is
                // returned.
                default:
                    function = null;
                    return InternalTransactionResult.Failure;
            }
            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Fills the fields common to every function from their parameter keys. As written this
        /// method cannot fail.
        /// </summary>
        private InternalTransactionResult AssignFunctionBaseFields(FunctionBase function)
        {
            this.AssignValueIfExists(ref function.ClientTitle, "CLIENTTITLE");
            this.AssignValueIfExists(ref function.SuppressUi, "SUPPRESSUI");
            this.AssignValueIfExists(ref function.SuppressUiPrompts, "SUPPRESSUIPROMPTS");
            this.AssignValueIfExists(ref function.XWebId, "XWEBID");
            // AuthKey is passed to AssignValueIfExists only when XWEBAUTHKEY is present in the
            // parameters.
            if (LibraryManager.Parameters.ContainsKey("XWEBAUTHKEY"))
            {
                this.AssignValueIfExists(ref function.AuthKey, "XWEBAUTHKEY");
            }
            this.AssignValueIfExists(ref function.TerminalId, "XWEBTERMINALID");
            this.AssignValueIfExists(ref function.UserId, "USERID");
            this.AssignValueIfExists(ref function.Password, "PASSWORD");

            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// The type tests run in order and most branches return at once, so a function normally
        /// reads only its own keys. A type with no branch, such as GetSecurityQuestions, keeps just
        /// the shared fields and still gets Success.
        /// </summary>
        private InternalTransactionResult AssignFunctionSpecificFields(FunctionBase function)
        {
            #region EmailUserId
            if (function is EmailUserId)
            {
                this.AssignValueIfExists(ref (function as EmailUserId).EmailAddress, "EMAILADDRESS");
                return InternalTransactionResult.Success;
            }
            #endregion

            #region GetReceipt
            if (function is GetReceipt)
            {
                this.AssignValueIfExists(ref (function as GetReceipt).TransactionId, "TRANSACTIONID");
                this.AssignValueIfExists(ref (function as GetReceipt).ReceiptId, "RECEIPTID");
                this.AssignValueIfExists(ref (function as GetReceipt).ReceiptFormat, "RECEIPTFORMAT");
                this.AssignValueIfExists(ref (function as GetReceipt).ReceiptSignatureLine, "RECEIPTSIGNATURELINE");
                this.AssignValueIfExists(ref (function as GetReceipt).ReceiptCopyLabel, "RECEIPTCOPYLABEL");
                this.AssignValueIfExists(ref (function as GetReceipt).ReceiptDuplicate, "RECEIPTDUPLICATE");
                // ORDERID and REFERENCEORDERID both target the same OrderID field, in this order,
                // so when both are supplied the later call decides what remains.
                this.AssignValueIfExists(ref function.OrderID, "ORDERID");
                this.AssignValueIfExists(ref function.OrderID, "REFERENCEORDERID");
                return InternalTransactionResult.Success;
            }
            #endregion

            #region GetReceiptIDs
            if (function is GetReceiptIds)
            {
                this.AssignValueIfExists(ref (function as GetReceiptIds).TransactionId, "TRANSACTIONID");
                return InternalTransactionResult.Success;
            }
            #endregion

            #region OfflineProcessingAgreement
            if (function is OfflineProcessignAgreement)
            {
                this.AssignValueIfExists(ref (function as OfflineProcessignAgreement).AgreementAccepted, "AGREEMENTACCEPTED");
                this.AssignValueIfExists(ref (function as OfflineProcessignAgreement).EmployeeName, "EMPLOYEENAME");
                this.AssignValueIfExists(ref (function as OfflineProcessignAgreement).EmployeeTitle, "EMPLOYEETITLE");
            }
            #endregion

            #region QueryUser
            if (function is QueryUser)
            {
                this.AssignValueIfExists(ref (function as QueryUser).ApplicationName, "APPLICATIONNAME");
                this.AssignValueIfExists(ref (function as QueryUser).ApplicationVersion, "APPLICATIONVERSION");
                this.AssignValueIfExists(ref (function as QueryUser).ApplicationPassword, "APPLICATIONPASSWORD");
                this.AssignValueIfExists(ref (function as QueryUser).ReturnAuthKeys, "RETURNAUTHKEYS");
                return InternalTransactionResult.Success;
            }
            #endregion

            #region ResetPassword
            if (function is ResetPassword)
            {
                this.AssignValueIfExists(ref (function as ResetPassword).SecurityAnswer, "SECURITYANSWER");
                return InternalTransactionResult.Success;
            }
            #endregion

            #region SetCompanyNickname
            if (function is SetCompanyNickname)
            {
                this.AssignValueIfExists(ref (function as SetCompanyNickname).CompanyNickname, "COMPANYNICKNAME");
                return InternalTransactionResult.Success;
            }
            #endregion

            #region SetTerminalNickname
            if (function is SetTerminalNickname)
            {
                this.AssignValueIfExists(ref (function as SetTerminalNickname).TerminalNickname, "TERMINALNICKNAME");
                return InternalTransactionResult.Success;
            }
            #endregion

            #region UpdateUserCredentials
            if (function is UpdateUserCredentials)
            {
                this.AssignValueIfExists(ref (function as UpdateUserCredentials).NewPassword, "NEWPASSWORD");
                this.AssignValueIfExists(ref (function as UpdateUserCredentials).NewSecurityQuestionId, "NEWSECURITYQUESTIONID");
                this.AssignValueIfExists(ref (function as UpdateUserCredentials).NewSecurityAnswer, "NEWSECURITYANSWER");
                return InternalTransactionResult.Success;
            }
            #endregion

            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Produces the raw gateway reply in output and returns whether the exchange counts as
        /// successful. The debug parameters checked here let the exchange be replayed from a file,
        /// forced to fail, or saved to a file.
        /// </summary>
        private bool ProcessFunction(FunctionBase funct, out string output)
        {
            // These debug flags are copied onto the function before any path is chosen, so they
            // are set even when a saved response is replayed.
            this.AssignValueIfExists(ref funct.DebugTriggerHostRequestFailures, "DEBUGTRIGGERHOSTREQUESTFAILURES");
            this.AssignValueIfExists(ref funct.DebugTriggerHostResponseFailures, "DEBUGTRIGGERHOSTRESPONSEFAILURES");
            this.AssignValueIfExists(ref funct.DebugReturnProcessorTransaction, "DEBUGRETURNPROCESSORTRANSACTION");

            bool result;
            // Replay mode never calls Process and always returns true, so the saved text goes
            // straight to ParseResponse. A saved file holding text that is not XML ends in the
            // Error Reading Response result.
            if (LibraryManager.Parameters.ContainsKey("DEBUGUSESAVEDRESPONSE"))
            {
                if (System.IO.File.Exists(_debugFilePrefix + "SavedResponse.txt"))
                {
                    using (StreamReader srIn = new StreamReader(_debugFilePrefix + "SavedResponse.txt"))
                    {
                        output = srIn.ReadToEnd();
                    }
                }
                else
                {
                    // With no saved file, a minimal reply with ResponseCode -1 is used instead.
                    // That code is not in ParseResponse's success list, so the run reports RESULT
                    // 4 Failed.
                    output = "<?xml version=\"1.0\" encoding=\"utf-16\"?><GatewayResponse><ResponseCode>-1</ResponseCode></GatewayResponse>";
                }

                result = true;
            }
            else
            {
                output = "";
                // This flag fails the call without calling Process, which leaves output empty.
                if (LibraryManager.Parameters.ContainsKey("DEBUGFAILBEFOREGATEWAYCOMMAFTER1STGENAC"))
                {
                    result = false;
                }
                else
                {
                    result = funct.Process(out output);

                    // Process has already run at this point; its reply is thrown away and the call
                    // is reported as failed.
                    if (LibraryManager.Parameters.ContainsKey("DEBUGFAILAFTERGATEWAYCOMMAFTER1STGENAC"))
                    {
                        output = "";
                        result = false;
                    }
                }

                // The file is written after the forced-failure flags, so it can hold an empty
                // string. It is written before the fallback message below, so that message is
                // never saved. Replay mode does not write this file.
                if (LibraryManager.Parameters.ContainsKey("DEBUGWRITESAVEDRESPONSE"))
                {
                    using (System.IO.StreamWriter outFile = new StreamWriter(_debugFilePrefix + "SavedResponse.txt"))
                    {
                        outFile.Write(output);
                    }
                }

                // A failure with empty output is given a fixed message; a failure that returned
                // text keeps that text.
                if (!result && string.IsNullOrEmpty(output))
                {
                    output = "Error Communicating with Host";
                }
            }

            return result;
        }

        /// <summary>
        /// Turns the raw reply into results. Any exception from loading the XML, converting the
        /// response code or running a type parser clears every result, including those added
        /// earlier in this call, and leaves RESULT 4 with Error Reading Response.
        /// </summary>
        private void ParseResponse(FunctionBase funct, string output)
        {
            try
            {
                XmlDocument response = new XmlDocument();
                // A null resolver keeps LoadXml from fetching external DTDs or entities that the
                // reply refers to.
                response.XmlResolver = null;
                response.LoadXml(output);
                XmlNode gateway = response.SelectSingleNode("/GatewayResponse");

                // XML that loads but has no GatewayResponse root reports Failed, with no
                // RESPONSECODE and no type-specific fields.
                if (gateway == null)
                {
                    LibraryManager.Results.AddResult("RESULT", "4");
                    LibraryManager.Results.AddResult("RESULTMSG", "Failed");
                }
                else
                {
                    // The "9999" default passed to ReadXmlElement is outside the success list
                    // below, so a reply that yields it reports Failed. A value that is not numeric
                    // makes Convert.ToInt32 throw into the catch below.
                    int rbc = Convert.ToInt32(XmlUtilities.ReadXmlElement(gateway, XWebResponseFields.ResponseCode.ToString(), "9999"));

                    // Only these ten codes map to RESULT 0 Success; every other value, including
                    // negatives, maps to RESULT 4 Failed. For example, 507 gives Success and 208
                    // gives Failed.
                    switch (rbc)
                    {
                        case 200:
                        case 201:
                        case 202:
                        case 203:
                        case 204:
                        case 205:
                        case 206:
                        case 214:
                        case 215:
                        case 507:
                            LibraryManager.Results.AddResult("RESULT", "0");
                            LibraryManager.Results.AddResult("RESULTMSG", "Success");
                            break;
                        default:
                            LibraryManager.Results.AddResult("RESULT", "4");
                            LibraryManager.Results.AddResult("RESULTMSG", "Failed");
                            break;
                    }

                    // RESPONSECODE and RESPONSEDESCRIPTION are added whatever RESULT was, and the
                    // type parser below runs even for failing codes.
                    LibraryManager.Results.AddResult("RESPONSECODE", rbc);
                    LibraryManager.Results.AddResult("RESPONSEDESCRIPTION", XmlUtilities.ReadXmlElement(gateway, XWebResponseFields.ResponseDescription.ToString(), ""));
                    
                    // EmailUserId and ResetPassword have no branch, so their results stop at the
                    // common fields added above.
                    if (funct is GetReceipt)
                    {
                        this.ParseGetReceipt(output);
                    }
                    else if (funct is GetReceiptIds)
                    {
                        ParseGetReceiptIDs(output);
                    }
                    else if (funct is GetSecurityQuestions)
                    {
                        ParseGetSecurityQuestions(output);
                    }
                    else if (funct is OfflineProcessignAgreement)
                    {
                        ParseOfflineProcessingAgreement(output);
                    }
                    else if (funct is QueryUser)
                    {
                        ParseQueryUser(output);
                    }
                    else if (funct is SetCompanyNickname)
                    {
                        ParseSetCompanyNickname(output);
                    }
                    else if (funct is SetTerminalNickname)
                    {
                        ParseSetTerminalNickname(output);
                    }
                    else if (funct is UpdateUserCredentials)
                    {
                        ParseUpdateUserCredentials(output);
                    }
                }
            }
            catch
            {
                LibraryManager.Results.ClearAllResults();
                LibraryManager.Results.AddResult("RESULT", "4");
                LibraryManager.Results.AddResult("RESULTMSG", "Error Reading Response");
            }
        }

        /// <summary>
        /// Adds the receipt result through SetReceiptResult, then the signature image, signature
        /// format and days to password expiration, each read by tag from the raw reply.
        /// </summary>
        private void ParseGetReceipt(string output)
        {
            SetReceiptResult(true, output);
            LibraryManager.Results.AddResult("SIGNATUREIMAGE", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.SignatureImage, output));
            LibraryManager.Results.AddResult("SIGNATUREFORMAT", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.SignatureFormat, output));
            LibraryManager.Results.AddResult("DAYSTOPASSWORDEXPIRATION", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.DaysToPasswordExpiration, output));
        }

        private static void ParseGetReceiptIDs(string output)
        {
            // A null count is read as zero, which produces no numbered fields. An empty or
            // non-numeric count throws and ends in ParseResponse's catch, which clears all
            // results.
            int numReceipts = Convert.ToInt32(XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.NumberOfReceipts, output) ?? "0");
            LibraryManager.Results.AddResult("NUMBEROFRECEIPTS", numReceipts);
            

            // Each list is looked up by numbered element name. With a count of 2, this adds
            // RECEIPTID1 and RECEIPTID2 from ReceiptID1 and ReceiptID2 in the reply, then does the
            // same for TRANSACTIONTYPE and HASSIGNATURE.
            foreach (KeyValuePair<string,string> entry in BuildDynamicFieldNames(XWebResponseFields.ReceiptID.ToString(), "RECEIPTID", numReceipts))
            {
                LibraryManager.Results.AddResult(entry.Value, XmlResponseUtilities.GetResponseValueByName(entry.Key, output));
            }

            foreach (KeyValuePair<string, string> entry in BuildDynamicFieldNames(XWebResponseFields.TransactionType.ToString(), "TRANSACTIONTYPE", numReceipts))
            {
                LibraryManager.Results.AddResult(entry.Value, XmlResponseUtilities.GetResponseValueByName(entry.Key, output));
            }

            foreach (KeyValuePair<string, string> entry in BuildDynamicFieldNames(XWebResponseFields.HasSignature.ToString(), "HASSIGNATURE", numReceipts))
            {
                LibraryManager.Results.AddResult(entry.Value, XmlResponseUtilities.GetResponseValueByName(entry.Key, output));
            }
            LibraryManager.Results.AddResult("DAYSTOPASSWORDEXPIRATION", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.DaysToPasswordExpiration, output));
        }

        private static void ParseGetSecurityQuestions(string output)
        {
            // The same count rule applies here: a null count means no SECURITYQUESTION entries,
            // and a count of 3 means SECURITYQUESTION1 to SECURITYQUESTION3.
            int numSecurityQuestions = Convert.ToInt32(XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.NumberOfSecurityQuestions, output) ?? "0");
            LibraryManager.Results.AddResult("NUMBEROFSECURITYQUESTIONS", numSecurityQuestions);
            foreach (KeyValuePair<string, string> entry in BuildDynamicFieldNames(XWebResponseFields.SecurityQuestion.ToString(), "SECURITYQUESTION", numSecurityQuestions))
            {
                LibraryManager.Results.AddResult(entry.Value, XmlResponseUtilities.GetResponseValueByName(entry.Key, output));
            }
            LibraryManager.Results.AddResult("SECURITYQUESTIONID", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.SecurityQuestionID, output));
        }

        private static void ParseOfflineProcessingAgreement(string output)
        {
            LibraryManager.Results.AddResult("OFFLINEENROLLED", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.OfflineEnrolled, output));
            LibraryManager.Results.AddResult("GATEWAYOFFLINEAMOUNTLIMIT", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.GatewayOfflineAmountLimit, output));
            LibraryManager.Results.AddResult("VOICEAUTHNUMBER", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.VoiceAuthNumber, output));
        }

        /// <summary>
        /// Adds the account and company fields, then seven numbered lists sized by
        /// NumberOfTerminals, then the address lines and masked tax ID.
        /// </summary>
        private static void ParseQueryUser(string output)
        {
            LibraryManager.Results.AddResult("DAYSTOPASSWORDEXPIRATION", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.DaysToPasswordExpiration, output));
            LibraryManager.Results.AddResult("USERROLE", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.UserRole, output));
            LibraryManager.Results.AddResult("XWEBID", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.XWebID, output));
            LibraryManager.Results.AddResult("COMPANYNAME", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CompanyName, output));
            LibraryManager.Results.AddResult("COMPANYNICKNAME", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CompanyNickname, output));
            // One count drives all seven lists, so entry N of each list shares index N. For
            // example, 3 terminals yields TERMINALID1 to TERMINALID3, TERMINALNAME1 to
            // TERMINALNAME3, and so on through AUTHKEY3.
            int numTerminal = Convert.ToInt32(XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.NumberOfTerminals, output) ?? "0");
            LibraryManager.Results.AddResult("NUMBEROFTERMINALS", numTerminal);

            foreach (KeyValuePair<string, string> entry in BuildDynamicFieldNames(XWebResponseFields.TerminalID.ToString(), "TERMINALID", numTerminal))
            {
                LibraryManager.Results.AddResult(entry.Value, XmlResponseUtilities.GetResponseValueByName(entry.Key, output));
            }

            foreach (KeyValuePair<string, string> entry in BuildDynamicFieldNames(XWebResponseFields.TerminalName.ToString(), "TERMINALNAME", numTerminal))
            {
                LibraryManager.Results.AddResult(entry.Value, XmlResponseUtilities.GetResponseValueByName(entry.Key, output));
            }

            foreach (KeyValuePair<string, string> entry in BuildDynamicFieldNames(XWebResponseFields.TerminalNickname.ToString(), "TERMINALNICKNAME", numTerminal))
            {
                LibraryManager.Results.AddResult(entry.Value, XmlResponseUtilities.GetResponseValueByName(entry.Key, output));
            }

            foreach (KeyValuePair<string, string> entry in BuildDynamicFieldNames(XWebResponseFields.TerminalType.ToString(), "TERMINALTYPE", numTerminal))
            {
                LibraryManager.Results.AddResult(entry.Value, XmlResponseUtilities.GetResponseValueByName(entry.Key, output));
            }

            foreach (KeyValuePair<string, string> entry in BuildDynamicFieldNames(XWebResponseFields.Industry.ToString(), "INDUSTRY", numTerminal))
            {
                LibraryManager.Results.AddResult(entry.Value, XmlResponseUtilities.GetResponseValueByName(entry.Key, output));
            }

            foreach (KeyValuePair<string, string> entry in BuildDynamicFieldNames(XWebResponseFields.ProcessorTID.ToString(), "PROCESSORTID", numTerminal))
            {
                LibraryManager.Results.AddResult(entry.Value, XmlResponseUtilities.GetResponseValueByName(entry.Key, output));
            }

            foreach (KeyValuePair<string, string> entry in BuildDynamicFieldNames(XWebResponseFields.AuthKey.ToString(), "AUTHKEY", numTerminal))
            {
                LibraryManager.Results.AddResult(entry.Value, XmlResponseUtilities.GetResponseValueByName(entry.Key, output));
            }

            LibraryManager.Results.AddResult("ADDRESS1", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Address1, output));
            LibraryManager.Results.AddResult("ADDRESS2", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Address2, output));
            LibraryManager.Results.AddResult("MASKEDFEDERALTAXID", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.MaskedFederalTaxID, output));
        }

        /// <summary>
        /// The nickname and credential parsers add only DAYSTOPASSWORDEXPIRATION beyond the common
        /// fields.
        /// </summary>
        private static void ParseSetCompanyNickname(string output)
        {
            LibraryManager.Results.AddResult("DAYSTOPASSWORDEXPIRATION", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.DaysToPasswordExpiration, output));
        }

        private static void ParseSetTerminalNickname(string output)
        {
            LibraryManager.Results.AddResult("DAYSTOPASSWORDEXPIRATION", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.DaysToPasswordExpiration, output));
        }

        private static void ParseUpdateUserCredentials(string output)
        {
            LibraryManager.Results.AddResult("DAYSTOPASSWORDEXPIRATION", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.DaysToPasswordExpiration, output));
        }

        /// <summary>
        /// Pairs reply element names with result keys by appending the same 1-based index to each.
        /// For example, responseName "TerminalID", resultName "TERMINALID" and a count of 2 give
        /// TerminalID1 to TERMINALID1 and TerminalID2 to TERMINALID2.
        /// </summary>
        private static Dictionary<string, string> BuildDynamicFieldNames(string responseName, string resultName, int numberOfFields)
        {
            Dictionary<string, string> fieldNames = new Dictionary<string, string>();
            // A count of zero or below never runs the loop and returns an empty dictionary, so
            // callers add no numbered results. Each index is unique, so Add never meets a
            // duplicate key.
            for (int index = 1; index <= numberOfFields; index++)
            {
                fieldNames.Add(responseName + index, resultName + index);
            }

            return fieldNames;
        }
        #endregion

        #region Device interaction and transaction building

        // XWeb functions use neither the pin pad nor a transaction; ExecuteFunction does the work.
        protected override ResponseCodes StartDeviceInteraction(DeviceParameters parameters, out SecureCardData cardData)
        {
            cardData = null;
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// Always yields a null transaction with Failure, so any base path that asks this handler
        /// for a transaction stops there.
        /// </summary>
        protected override InternalTransactionResult GetTransaction(TransactionTypes tranType, SecureCardData cardData, out TransactionBase tran)
        {
            tran = null;
            return InternalTransactionResult.Failure;
        }

        #endregion
    }
}
