using System;
using System.Windows.Forms;
using System.IO;

namespace CIP
{
    /// <summary>
    /// Entry point with three modes chosen by argument count. With no arguments it edits the setup
    /// in the working directory. With one argument it edits the setup in the given folder. With
    /// more arguments it runs one transaction and writes the result and flag files.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // One integrator serves every mode. Only the transaction mode loads a setup into
                // it and clears it.
                cipeinet.EasyIntegrator c_ei = new cipeinet.EasyIntegrator();

                if (args.Length == 0)
                {
                    // This is a relative path, so it resolves against the current working
                    // directory, not the executable's folder.
                    string strFilePath = "CIPSetup.txt";
                    string strData = "";

                    //If this file already exists, load the stored setup

                   if (System.IO.File.Exists(strFilePath))
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(strFilePath))
                        {
                            strData = reader.ReadToEnd();
                        }
                    }

                    //Display GUI and save settings
                    strData = c_ei.Setup(strData);

                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(strFilePath))
                    {
                        // WriteLine appends a line break after the data Setup returns. That break
                        // comes back in the text read on the next run.
                        writer.WriteLine(strData);
                    }
                }

                // This is a separate if, not else-if, but it cannot also match after the
                // zero-argument case.
                if (args.Length == 1)
                {
                    //Determine the file path based on the argument passed

                    string strFilePath = args[0] + "CIPSetup.txt";

                    //Replace special character with a space since white space is 
                    //difficult to pass through Operating System
                    strFilePath = strFilePath.Replace("*", " ");

                    string strData = "";

                    //If this file already exists, load the stored setup

                    if (System.IO.File.Exists(strFilePath))
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(strFilePath))
                        {
                            strData = reader.ReadToEnd();
                        }
                    }

                    //Display GUI and save settings
                    strData = c_ei.Setup(strData);

                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(strFilePath))
                    {
                        writer.WriteLine(strData);
                    }
                  
                }
                else if (args.Length > 1)
                {
                    //Initialize strings and their file locations

                    string strSetup = "";
                    string strDataPath = "CIPdata.txt";
                    string strDataOut = "Failed";
                    string strFlagPath = "CIPflag.txt";
                    string strSetupPath = "CIPSetup.txt";

                    //First argument is the directory of the data, flag and setup files

                    strDataPath = args[0] + "CIPdata.txt";
                    // The folder argument is joined directly to the file name, so it must already
                    // end with a path separator.
                    strFlagPath = args[0] + "CIPflag.txt";
                    strSetupPath = args[0] + "CIPSetup.txt";

                    //Replace special character with a space since white space is 
                    //difficult to pass through Operating System

                    strDataPath = strDataPath.Replace("*", " ");
                    // Every '*' in the folder argument becomes a space, so a folder name cannot
                    // contain a real '*'.
                    strFlagPath = strFlagPath.Replace("*", " ");
                    strSetupPath = strSetupPath.Replace("*", " ");

                    //If this file already exists, load the stored setup
                    if (System.IO.File.Exists(strSetupPath))
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(strSetupPath))
                        {
                            strSetup = reader.ReadToEnd();
                        }
                    }
                    else //Otherwise display the setup GUI
                    {
                        // A setup entered here is used for this run only. It is never written to
                        // file, so the setup screen appears again on every run until the file
                        // exists.
                        strSetup = c_ei.Setup(strSetup);
                    }

                    // A missing argument, a bad amount or a failing library call leaves
                    // strDataOut as "Failed", and both files are still written below.
                    try
                    {
                        //Load the setup to the Easy Integrator
                        c_ei.LoadSetup(strSetup);

                        //Reset the CIP 
                        c_ei.Clear();

                        //Second argument is the transaction command (Sale, Return, Tip, etc.)
                        string strCommand = args[1];
                        // This mode reads arguments up to index 5, so it needs at least six. With
                        // fewer the result is "Failed".
                        c_ei.transFields.TransactionReference = args[2];
                        c_ei.transFields.Cashier = args[3];
                        // The sign carries the direction and only the absolute value is sent. For
                        // example, Sale with "-12.50" becomes a credit return of 12.50. Amounts
                        // always use a dot as the decimal separator, whatever the culture.
                        double dAmountTotal = Convert.ToDouble(args[4], System.Globalization.CultureInfo.InvariantCulture);
                        c_ei.transFields.AmountTotal = Math.Abs(dAmountTotal);
                        double dAmountTip = Convert.ToDouble(args[5], System.Globalization.CultureInfo.InvariantCulture);
                        c_ei.transFields.AmountTip = Math.Abs(dAmountTip);

                        // The comparison is case-sensitive, so "sale" matches nothing. An unmatched
                        // command runs no transaction, but the results and the flag are still written.
                        if (string.Compare(strCommand, "Sale") == 0 && dAmountTotal >= 0)
                            c_ei.CreditSale();
                        else if (string.Compare(strCommand, "Sale") == 0 && dAmountTotal < 0)
                            c_ei.CreditReturn();
                        else if (string.Compare(strCommand, "Return") == 0)
                            c_ei.CreditReturn();
                        else if (string.Compare(strCommand, "Debit") == 0 && dAmountTotal >= 0)
                            c_ei.DebitSale();
                        else if (string.Compare(strCommand, "Debit") == 0 && dAmountTotal < 0)
                            c_ei.DebitReturn();
                        else if (string.Compare(strCommand, "Tip") == 0)
                        {
                            // Tip and Void also read args[6], so they need seven arguments.
                            c_ei.transFields.UniqueTransRef = args[6];
                            c_ei.CreditAddTip();
                        }
                        else if (string.Compare(strCommand, "Void") == 0)
                        {
                            c_ei.transFields.UniqueTransRef = args[6];
                            c_ei.GenericVoid();
                        }
                        else if (string.Compare(strCommand, "GiftAddValue") == 0)
                            c_ei.GiftAddValue();
                        else if (string.Compare(strCommand, "GiftRedeem") == 0)
                            c_ei.GiftRedeem();
                        else if (string.Compare(strCommand, "GiftBalance") == 0)
                            c_ei.GiftBalance();
                    
                        // Result values are inserted as-is, with no escaping. Any '<' or '&' they
                        // contain ends up in the tag text unchanged.
                        strDataOut = "<Approved>" + (c_ei.IsApproved() ? "True" : "False") + "</Approved>\r\n"
                                         + "<AprNum>" + c_ei.resultsFields.ApprovalNumberResult + "</AprNum>\r\n"
                                         + "<TransID>" + c_ei.resultsFields.UniqueTransID + "</TransID>\r\n"
                                         + "<Message>" + c_ei.resultsFields.ResultMessage + "</Message>\r\n"
                                         + "<CardType>" + c_ei.resultsFields.AccountCardType + "</CardType>\r\n"
                                         + "<Account>" + c_ei.resultsFields.MaskedAccount + "</Account>\r\n"
                                         + "<AVSCode>" + c_ei.resultsFields.AVSResponseCode + "</AVSCode>\r\n"
                                         + "<AVSText>" + c_ei.resultsFields.AVSResponseText + "</AVSText>\r\n"
                                         + "<CVVCode>" + c_ei.resultsFields.CVVResponseCode + "</CVVCode>\r\n"
                                         + "<CVVText>" + c_ei.resultsFields.CVVResponseText + "</CVVText>\r\n"
                                         + "<TransType>" + c_ei.resultsFields.TransactionType + "</TransType>\r\n"
                                         + "<Amount>" + c_ei.resultsFields.AmountBalance + "</Amount>\r\n"
                                         + "<Name>" + c_ei.resultsFields.BillingName + "</Name>\r\n";
                    }
                    catch (Exception)
                    {
                    }
                    
                    // This overwrites any earlier result file.
                    System.IO.TextWriter tw = new System.IO.StreamWriter(strDataPath);

                    tw.Write(strDataOut);

                    tw.Close();

                    // The flag is written only after the data file is closed. A caller that waits
                    // for "Ready" therefore reads a complete result.
                    System.IO.TextWriter twFlag = new System.IO.StreamWriter(strFlagPath);

                    twFlag.Write("Ready");

                    twFlag.Close();
               }
        }
    }
}
