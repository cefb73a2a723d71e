// Stand-in for the payment integration library cipeinet, whose setup screen, card reader and
// payment gateway cannot be had here. It holds only the members that CIP's Program calls and
// approves or declines each transaction by plain local rules. It is no licence or purchase check.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace cipeinet
{
    public class TransFields
    {
        public string TransactionReference = "";
        public string Cashier = "";
        public string UniqueTransRef = "";
        public double AmountTotal;
        public double AmountTip;
    }

    public class ResultsFields
    {
        public string ApprovalNumberResult = "", UniqueTransID = "", ResultMessage = "", AccountCardType = "",
            MaskedAccount = "", AVSResponseCode = "", AVSResponseText = "", CVVResponseCode = "",
            CVVResponseText = "", TransactionType = "", AmountBalance = "", BillingName = "";
    }

    public class EasyIntegrator
    {
        public TransFields transFields = new TransFields();
        public ResultsFields resultsFields = new ResultsFields();

        // The card that the stand-in's reader reads, and its holder, both from the loaded setup
        string strCard = "";
        string strName = "";
        bool bApproved;
        static readonly Random c_random = new Random();

        /// <summary>
        /// Shows the setup in a modal window. OK returns the edited text; Cancel or closing returns
        /// the setup unchanged.
        /// </summary>
        public string Setup(string strSetup)
        {
            using (Form form = new Form())
            {
                TextBox box = new TextBox();
                box.Multiline = true;
                box.AcceptsReturn = true;
                box.Dock = DockStyle.Fill;
                box.Text = strSetup;
                Button btnOK = new Button();
                btnOK.Text = "OK";
                btnOK.DialogResult = DialogResult.OK;
                btnOK.Dock = DockStyle.Bottom;
                Button btnCancel = new Button();
                btnCancel.Text = "Cancel";
                btnCancel.DialogResult = DialogResult.Cancel;
                btnCancel.Dock = DockStyle.Bottom;
                form.Text = "CIP Setup";
                form.CancelButton = btnCancel;
                form.Controls.AddRange(new Control[] { box, btnOK, btnCancel });
                return form.ShowDialog() == DialogResult.OK ? box.Text : strSetup;
            }
        }

        public void LoadSetup(string strSetup)
        {
            strCard = "";
            strName = "";
            foreach (string strLine in strSetup.Split('\r', '\n'))
            {
                if (strLine.StartsWith("Card="))
                    strCard = strLine.Substring(5).Trim();
                else if (strLine.StartsWith("Name="))
                    strName = strLine.Substring(5).Trim();
            }
        }

        public void Clear()
        {
            transFields = new TransFields();
            resultsFields = new ResultsFields();
            bApproved = false;
        }

        public bool IsApproved()
        {
            return bApproved;
        }

        public void CreditSale() { CardTransaction("CreditSale"); }
        public void CreditReturn() { CardTransaction("CreditReturn"); }
        public void DebitSale() { CardTransaction("DebitSale"); }
        public void DebitReturn() { CardTransaction("DebitReturn"); }
        public void CreditAddTip() { ReferenceTransaction("CreditAddTip"); }
        public void GenericVoid() { ReferenceTransaction("GenericVoid"); }
        public void GiftAddValue() { GiftTransaction("GiftAddValue", transFields.AmountTotal); }
        public void GiftRedeem() { GiftTransaction("GiftRedeem", -transFields.AmountTotal); }
        public void GiftBalance() { GiftTransaction("GiftBalance", 0); }

        void CardTransaction(string strType)
        {
            if (strCard == "")
                Decline("DECLINED: NO CARD READ");
            else if (!(transFields.AmountTotal > 0))
                Decline("DECLINED: AMOUNT MUST BE ABOVE 0");
            else
                Approve(strType, transFields.AmountTotal + transFields.AmountTip);
        }

        void ReferenceTransaction(string strType)
        {
            if (string.IsNullOrEmpty(transFields.UniqueTransRef))
                Decline("DECLINED: NO TRANSACTION ID");
            else
                Approve(strType, transFields.AmountTotal + transFields.AmountTip);
        }

        // Gift balances are kept a line per card, "number=balance", in one file in the temp folder
        void GiftTransaction(string strType, double dChange)
        {
            if (strCard == "")
            {
                Decline("DECLINED: NO CARD READ");
                return;
            }
            string strPath = Path.Combine(Path.GetTempPath(), "cipeinet-gift.txt");
            Dictionary<string, double> balances = new Dictionary<string, double>();
            if (File.Exists(strPath))
            {
                foreach (string strLine in File.ReadAllLines(strPath))
                {
                    string[] parts = strLine.Split('=');
                    balances[parts[0]] = double.Parse(parts[1], CultureInfo.InvariantCulture);
                }
            }
            double dBalance;
            balances.TryGetValue(strCard, out dBalance);
            dBalance = Math.Round(dBalance + dChange, 2);
            if (dBalance < 0)
            {
                Decline("DECLINED: AMOUNT IS MORE THAN THE BALANCE");
                return;
            }
            balances[strCard] = dBalance;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, double> balance in balances)
                lines.Add(balance.Key + "=" + balance.Value.ToString("0.00", CultureInfo.InvariantCulture));
            File.WriteAllLines(strPath, lines);
            Approve(strType, dBalance);
        }

        void Decline(string strMessage)
        {
            bApproved = false;
            resultsFields.ResultMessage = strMessage;
        }

        void Approve(string strType, double dAmount)
        {
            bApproved = true;
            resultsFields.ApprovalNumberResult = c_random.Next(100000, 1000000).ToString();
            resultsFields.UniqueTransID = Guid.NewGuid().ToString("N");
            resultsFields.ResultMessage = "APPROVED";
            resultsFields.TransactionType = strType;
            resultsFields.AmountBalance = dAmount.ToString("0.00", CultureInfo.InvariantCulture);
            resultsFields.BillingName = strName;
            if (strCard != "")
            {
                // The first digit gives the card type: 3 AMEX, 4 VISA, 5 MC, 6 DISC
                string[] types = { "AMEX", "VISA", "MC", "DISC" };
                int iType = "3456".IndexOf(strCard[0]);
                resultsFields.AccountCardType = iType < 0 ? "OTHER" : types[iType];
                int iShown = Math.Min(4, strCard.Length);
                resultsFields.MaskedAccount = new string('*', strCard.Length - iShown) + strCard.Substring(strCard.Length - iShown);
            }
        }
    }
}
