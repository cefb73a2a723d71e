/*
 * Runs the CIP program's entry point through reflection and checks the CIPdata.txt and CIPflag.txt
 * files it leaves in a fresh temp folder. Run answers any setup window with a Windows Forms timer,
 * and Transact adds the folder as the first argument and reads both files. The shared setup names
 * a card that the stub reader approves, so the results carry known card, account and name fields.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CIP.Tests
{
    // Runs the program's entry point as the point-of-sale program starts it, in a fresh folder each
    public class ProgramTests
    {
        /// <summary>
        /// The leading 4 makes the stub report VISA, and only the last four of the 16 digits are
        /// shown, after 12 stars.
        /// </summary>
        const string strSetup = "Card=4111111111111111\r\nName=ANN LEE";
        /// <summary>
        /// The trailing separator lets file names be joined by plain concatenation.
        /// </summary>
        string strDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        string strShown;

        // Runs Main; if a setup window opens, records its text, types strEdit into it and presses OK
        void Run(string strEdit, params string[] args)
        {
            // A Windows Forms timer ticks on the UI thread, so while ShowDialog runs its modal
            // loop, a tick can reach the open form and its controls.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (form == null)
                    return;
                // Stopping first means only one window is answered per run.
                timer.Stop();
                TextBox box = form.Controls.OfType<TextBox>().First();
                strShown = box.Text;
                box.Text = strEdit;
                // OK carries DialogResult.OK, so the window closes and the stub's Setup returns
                // the edited text.
                form.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            };
            timer.Start();
            try
            {
                // Main is static, so the target is null, and its string array is wrapped as the
                // one parameter.
                Assembly.Load("CIP").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Disposing the timer means no later test is answered by a timer that never found
                // a window.
                timer.Dispose();
            }
        }

        string Transact(params string[] args)
        {
            Run(strSetup, new[] { strDir }.Concat(args).ToArray());
            // "Ready" is expected whether the transaction was approved or not.
            Assert.Equal("Ready", File.ReadAllText(strDir + "CIPflag.txt"));
            return File.ReadAllText(strDir + "CIPdata.txt");
        }

        public ProgramTests()
        {
            Directory.CreateDirectory(strDir);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SetupShowsStoredSetupAndSavesEdit(bool bFolderArgument)
        {
            string strFolder = Path.Combine(strDir, "pos data") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(strFolder);
            File.WriteAllText(strFolder + "CIPSetup.txt", "Card=1");
            string strOldDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = bFolderArgument ? strDir : strFolder;
            try
            {
                // The stars stand in for the space in "pos data"; the test expects the program to
                // map them back. With no argument, the current directory is the setup folder.
                Run("Card=2", bFolderArgument ? new[] { strFolder.Replace(" ", "*") } : new string[0]);
            }
            finally
            {
                Environment.CurrentDirectory = strOldDirectory;
            }
            Assert.Equal("Card=1", strShown);
            // The edit is saved with a trailing newline.
            Assert.Equal("Card=2" + Environment.NewLine, File.ReadAllText(strFolder + "CIPSetup.txt"));
        }

        [Theory]
        [InlineData("Sale", "12.50", null, true, "CreditSale")]
        [InlineData("Sale", "-12.50", null, true, "CreditReturn")]
        [InlineData("Return", "12.50", null, true, "CreditReturn")]
        [InlineData("Debit", "12.50", null, true, "DebitSale")]
        [InlineData("Debit", "-12.50", null, true, "DebitReturn")]
        [InlineData("Tip", "12.50", "T1", true, "CreditAddTip")]
        [InlineData("Void", "12.50", "T1", true, "GenericVoid")]
        [InlineData("sale", "12.50", null, false, "")]
        public void CommandAndSignChooseTransaction(string strCommand, string strAmount, string strId, bool bApproved, string strType)
        {
            File.WriteAllText(strDir + "CIPSetup.txt", strSetup);
            string[] args = { strCommand, "R1", "Ann", strAmount, "2.00", strId };
            // A null ID drops the sixth argument.
            string strData = Transact(strId == null ? args.Take(5).ToArray() : args);
            // An unknown command such as lowercase "sale" is expected to give False and an empty
            // type.
            Assert.Contains("<Approved>" + bApproved + "</Approved>", strData);
            Assert.Contains("<TransType>" + strType + "</TransType>", strData);
            if (bApproved)
            {
                Assert.Contains("<CardType>VISA</CardType>\r\n<Account>************1111</Account>", strData);
                // 12.50 plus 2.00 tip gives 14.50, even for "-12.50", so the amount reaches the
                // stub positive; the stub declines amounts not above 0.
                Assert.Contains("<Amount>14.50</Amount>\r\n<Name>ANN LEE</Name>", strData);
            }
        }

        [Fact]
        public void FailedTransactionStillWritesResultAndFlag()
        {
            File.WriteAllText(strDir + "CIPSetup.txt", strSetup);
            // Tip without an ID is declined by the stub, and the data file then holds just
            // "Failed".
            Assert.Equal("Failed", Transact("Tip", "R1", "Ann", "12.50", "2.00"));
        }

        [Fact]
        public void AmountsAreReadWithADotInAnyCulture()
        {
            File.WriteAllText(strDir + "CIPSetup.txt", strSetup);
            CultureInfo c_old = CultureInfo.CurrentCulture;
            // Under de-DE the comma is the decimal mark, so 14.50 shows the amounts were read with
            // the invariant culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Contains("<Amount>14.50</Amount>", Transact("Sale", "R1", "Ann", "12.50", "2.00"));
            }
            finally
            {
                CultureInfo.CurrentCulture = c_old;
            }
        }

        [Fact]
        public void GiftCardAddRedeemAndBalance()
        {
            // The stub keeps gift balances in a shared temp file, so a fresh card number starts at
            // 0: adding 20.00 gives 20.00, redeeming 5.00 leaves 15.00, and the balance query
            // changes it by 0.
            File.WriteAllText(strDir + "CIPSetup.txt", "Card=6" + DateTime.Now.Ticks);
            Assert.Contains("<Amount>20.00</Amount>", Transact("GiftAddValue", "R1", "Ann", "20.00", "0"));
            Assert.Contains("<Amount>15.00</Amount>", Transact("GiftRedeem", "R2", "Ann", "5.00", "0"));
            string strData = Transact("GiftBalance", "R3", "Ann", "0", "0");
            Assert.Contains("<Approved>True</Approved>", strData);
            Assert.Contains("<Amount>15.00</Amount>", strData);
        }

        [Fact]
        public void MissingSetupIsAskedForThisRunOnly()
        {
            string strData = Transact("Sale", "R1", "Ann", "12.50", "0");
            // An empty window means no stored setup; the typed setup is used but never saved.
            Assert.Equal("", strShown);
            Assert.Contains("<Approved>True</Approved>", strData);
            Assert.False(File.Exists(strDir + "CIPSetup.txt"));
        }
    }
}
