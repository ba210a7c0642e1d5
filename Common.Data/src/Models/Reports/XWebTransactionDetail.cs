/*
 * Carries option flags plus merchant, bank and processor selection for a transaction detail
 * report, along with a private collection of ModelXWebTransactionDetail rows.
 */
using System.Collections.ObjectModel;
using System.Data.SQLite;
using Common.Data.Models.Reports.Models;

namespace Common.Data.Models.Reports
{
    internal class XWebTransactionDetail
    {
        /// <summary>
        /// RunningOnServer, CalculateBatchTotalForPartialReversals and HideCcSettleTransactions
        /// default to true. Every other flag starts false and the strings start null.
        /// </summary>
        public bool RunningOnServer = true;
        public bool UseAdjValuesAndHideAdjustments;
        public bool UsePartRevValuesAndHidePartialReversals;
        public bool HideDuplicateVoids;
        public bool IncludeAllMids;
        public bool IncludeTransFirstAchCheckTransactions;
        public bool CalculateBatchTotalForPartialReversals = true;
        public bool HideCcSettleTransactions = true;
        public string MerchantId;
        public string BankId;
        public Enums.CreditCardProcessorType Processor;

        private ObservableCollection<ModelXWebTransactionDetail> _tranDetail;


    }
}
