/*
 * Renders one payment receipt as a single-page PDF, saves it in a folder under the user's temp
 * directory and opens it in the shell's default viewer. ShowPdfReceipt walks a ReceiptFields
 * object from top to bottom, drawing each label in a left column and its value in a right column,
 * while a running y position moves down the page. Before saving, it creates the folder if it is
 * missing, or otherwise purges pdfs in it that were last accessed over a minute ago. Viewer
 * processes it gets back are held in a static list until their Exited handler removes them and
 * tries to delete the file. Errors go to the optional event log and are reported as a false
 * return.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CommonCL;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Moneris320CL
{
    /// <summary>
    /// Holds no per-call state; the only shared state is static: the folder path and the list of
    /// open viewer processes, used by every call.
    /// </summary>
    public class ReceiptGenerator
    {
        /// <summary>
        /// Set once by the static constructor; every save, purge and deletion uses this folder.
        /// </summary>
        private static readonly string _sTempFolderPath;
        /// <summary>
        /// Distance in points from the right page edge to where each right-column value starts;
        /// values are drawn left-aligned from there.
        /// </summary>
        private const int RIGHT_SIDE_SPACING = 210;

        /// <summary>
        /// Keeps viewer processes, and so their Exited subscriptions, reachable until the viewer
        /// closes; entries are removed by process id in pdfViewer_Exited.
        /// </summary>
        static List<Process> _displayedPdfReceipts = new List<Process>();

        static ReceiptGenerator()
        {
            // A fixed subfolder of the current user's temp path, created on the first save if it
            // does not exist.
            _sTempFolderPath = Path.Combine(Path.GetTempPath(), "SED2.0 Receipts");
        }

        /// <summary>
        /// Returns true only when the receipt was drawn and saved and the viewer launch did not
        /// throw. Any exception, including a null Merchant or an unparsable Amount or TipAmount, is
        /// logged and yields false. bPrintCustomerCopy picks the footer and the C or M file-name
        /// suffix. eventLog may be null, and failures are then silent.
        /// </summary>
        public static bool ShowPdfReceipt(ReceiptFields receiptData, bool bPrintCustomerCopy, IEventLog eventLog)
        {
            bool bRet = false;
            // Declared outside the try so the finally block can dispose it whether drawing
            // succeeds or fails.
            PdfDocument pdfRcpt = null;

            try
            {
                // Set page info
                pdfRcpt = new PdfDocument();
                PdfPage page = pdfRcpt.AddPage();

                // Get an XGraphics object for drawing
                XGraphics gfx = XGraphics.FromPdfPage(page);

                // Create fonts
                XFont baseFontReg = new XFont("Anonymous Pro", 16, XFontStyleEx.Regular);
                XFont baseFontBold = new XFont("Anonymous Pro", 16, XFontStyleEx.Bold);
                XFont baseFontBoldMerchName = new XFont("Anonymous Pro", 20, XFontStyleEx.Bold);
                XFont baseFontBoldApp = new XFont("Anonymous Pro", 10, XFontStyleEx.Bold);
                XFont baseFontBoldDisclaimer = new XFont("Anonymous Pro", 9, XFontStyleEx.Bold);

                int nLeftSideSpacing = 80;
                // Top of the next line. Each `ypos += n` inside an XRect advances it before that
                // line is drawn. In the header, 40 becomes 60 for the merchant name, 90 for the
                // address after the extra 10, 110 for the city line, and 150 for the date and
                // time.
                int ypos = 40;
                // Smaller step for the 10-point chip-data lines.
                int yspacing = 10;

                // Build the actual receipt
                gfx.DrawString(receiptData.Merchant.Name ?? "", baseFontBoldMerchName, XBrushes.Black, new XRect(0, ypos += 20, page.Width, page.Height), XStringFormats.TopCenter);
                // Extra gap below the larger 20-point merchant name.
                ypos += 10;
                // Centered lines use a rectangle spanning the full page width from x 0, so
                // TopCenter centers them on the page.
                gfx.DrawString(receiptData.Merchant.Address ?? "", baseFontReg, XBrushes.Black, new XRect(0, ypos += 20, page.Width, page.Height), XStringFormats.TopCenter);
                gfx.DrawString(String.Format("{0}, {1} {2}", receiptData.Merchant.City ?? "", receiptData.Merchant.State ?? "", receiptData.Merchant.Zip ?? ""), baseFontReg, XBrushes.Black, new XRect(0, ypos += 20, page.Width, page.Height), XStringFormats.TopCenter);
                ypos += 20;
                gfx.DrawString(receiptData.TransDate ?? "", baseFontReg, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += 20, page.Width, page.Height), XStringFormats.TopLeft);
                // Uses the same ypos as the date, so the time sits on the same line in the right
                // column.
                gfx.DrawString(receiptData.TransTime ?? "", baseFontReg, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString(receiptData.Type ?? "", baseFontBold, XBrushes.Black, new XRect(0, ypos += 20, page.Width, page.Height), XStringFormats.TopCenter);
                // The invoice row, and the 30-point step before it, appear only when an invoice
                // number is present. Otherwise the reference line follows the type line by 20.
                if (!String.IsNullOrEmpty(receiptData.InvoiceNumber))
                {
                    gfx.DrawString(FieldNames.InvoiceNumber, baseFontReg, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += 30, page.Width, page.Height), XStringFormats.TopLeft);
                    gfx.DrawString(receiptData.InvoiceNumber ?? "", baseFontReg, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                }
                gfx.DrawString(FieldNames.ReferenceNumber, baseFontReg, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += 20, page.Width, page.Height), XStringFormats.TopLeft);
                // Prints the reference number and the PanEntry code together, separated by a
                // space.
                gfx.DrawString((receiptData.RefNum + " " + receiptData.PanEntry) ?? "", baseFontReg, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString(FieldNames.AuthenticationNumber, baseFontReg, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += 20, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString(receiptData.AuthCode ?? "", baseFontReg, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString(FieldNames.ISOCode, baseFontReg, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += 20, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString(receiptData.IsoCode ?? "", baseFontReg, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                // Blank 20-point gap before the account and masked card number line.
                ypos += 20;
                gfx.DrawString(receiptData.Account ?? "", baseFontReg, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += 20, page.Width, page.Height), XStringFormats.TopLeft);
                // A null card number is replaced with empty, writing back into the caller's
                // object, so the Length check below can't throw.
                receiptData.CardNumber = receiptData.CardNumber ?? "";
                string cardNum = "";
                // Card numbers of five characters or fewer print nothing. Longer ones keep only
                // the last four, so "4111111111111111" becomes "XXXXXXXXXXXX1111". Twelve X's are
                // used whatever the real length.
                if (receiptData.CardNumber.Length > 5)
                {
                    cardNum = "XXXXXXXXXXXX" + receiptData.CardNumber.Substring(receiptData.CardNumber.Length - 4, 4);
                }
                gfx.DrawString(cardNum, baseFontReg, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString(FieldNames.ResponseMessage, baseFontReg, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += 20, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString(receiptData.Message ?? "", baseFontReg, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString(FieldNames.ResponseCode, baseFontReg, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += 20, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString(receiptData.ResponseCode ?? "", baseFontReg, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                // Amount is the total including the tip. Both are parsed with the current culture,
                // and a null or non-numeric value throws, ending the call with false. Example:
                // Amount "25.00" and TipAmount "5.00" print 20.00, 5.00 and a bold total of 25.00.
                double amount = Double.Parse(receiptData.Amount);
                double tip = Double.Parse(receiptData.TipAmount);
                gfx.DrawString(FieldNames.Amount, baseFontReg, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += 20, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString((amount - tip).ToString("0.00"), baseFontReg, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString(FieldNames.Tip, baseFontReg, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += 20, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString(tip.ToString("0.00"), baseFontReg, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString(FieldNames.Total, baseFontBold, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += 20, page.Width, page.Height), XStringFormats.TopLeft);
                gfx.DrawString(amount.ToString("0.00"), baseFontBold, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);

                // The chip-data block is drawn only for PanEntry "C" or "H", and then only when
                // TransType is not "02". In every other case the footer follows the total
                // directly.
                if (receiptData.PanEntry == "C" || receiptData.PanEntry == "H")
                {
                    if (receiptData.TransType != "02")
                    {
                        ypos += 20;
                        gfx.DrawString("APN:", baseFontBoldApp, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += 20, page.Width, page.Height), XStringFormats.TopLeft);
                        gfx.DrawString(receiptData.AppPreferredName ?? "", baseFontBoldApp, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                        // Lines in this block step by yspacing, 10 points, to match the 10-point
                        // font.
                        gfx.DrawString("AID:", baseFontBoldApp, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += yspacing, page.Width, page.Height), XStringFormats.TopLeft);
                        gfx.DrawString(receiptData.EmvAID ?? "", baseFontBoldApp, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                        gfx.DrawString("TVR(ARQC):", baseFontBoldApp, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += yspacing, page.Width, page.Height), XStringFormats.TopLeft);
                        gfx.DrawString(receiptData.TvrARQC ?? "", baseFontBoldApp, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                        // TVR(TCACC) and the two supplemental lines are skipped when empty, which
                        // moves each later line up by 10.
                        if (!String.IsNullOrEmpty(receiptData.TvrTCACC))
                        {
                            gfx.DrawString("TVR(TCACC):", baseFontBoldApp, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += yspacing, page.Width, page.Height), XStringFormats.TopLeft);
                            gfx.DrawString(receiptData.TvrTCACC ?? "", baseFontBoldApp, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                        }
                        gfx.DrawString("TSI:", baseFontBoldApp, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += yspacing, page.Width, page.Height), XStringFormats.TopLeft);
                        gfx.DrawString(receiptData.TSI ?? "", baseFontBoldApp, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                        gfx.DrawString("ARQC:", baseFontBoldApp, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += yspacing, page.Width, page.Height), XStringFormats.TopLeft);
                        gfx.DrawString(receiptData.ARQC ?? "", baseFontBoldApp, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                        if (!String.IsNullOrEmpty(receiptData.SupplementalData))
                        {
                            gfx.DrawString("SUPP DATA 1:", baseFontBoldApp, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += yspacing, page.Width, page.Height), XStringFormats.TopLeft);
                            gfx.DrawString(receiptData.SupplementalData ?? "", baseFontBoldApp, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                        }
                        if (!String.IsNullOrEmpty(receiptData.SupplementalData2))
                        {
                            gfx.DrawString("SUPP DATA 2:", baseFontBoldApp, XBrushes.Black, new XRect(nLeftSideSpacing, ypos += yspacing, page.Width, page.Height), XStringFormats.TopLeft);
                            gfx.DrawString(receiptData.SupplementalData2 ?? "", baseFontBoldApp, XBrushes.Black, new XRect(page.Width - RIGHT_SIDE_SPACING, ypos, page.Width, page.Height), XStringFormats.TopLeft);
                        }
                    }
                }

                // The customer copy gets the retention notice and the cardholder-copy label. The
                // merchant copy instead gets a signature line, a caption, contract text, the
                // retention notice and the merchant-copy label. Both footers start 120 points
                // below the last line.
                if (bPrintCustomerCopy)
                {
                    gfx.DrawString(FieldNames.ImportantRetain, baseFontBoldDisclaimer, XBrushes.Black, new XRect(0, ypos += 120, page.Width, page.Height), XStringFormats.TopCenter);
                    gfx.DrawString(FieldNames.CardholderCopy, baseFontReg, XBrushes.Black, new XRect(0, ypos += 15, page.Width, page.Height), XStringFormats.TopCenter);
                }
                else
                {
                    gfx.DrawString("X ________________________________________________________", baseFontReg, XBrushes.Black, new XRect(0, ypos += 120, page.Width, page.Height), XStringFormats.TopCenter);
                    gfx.DrawString(FieldNames.CardholderSignature, baseFontReg, XBrushes.Black, new XRect(0, ypos += 20, page.Width, page.Height), XStringFormats.TopCenter);
                    gfx.DrawString(FieldNames.CardholderContract, baseFontBoldDisclaimer, XBrushes.Black, new XRect(0, ypos += 25, page.Width, page.Height), XStringFormats.TopCenter);
                    gfx.DrawString(FieldNames.ImportantRetain, baseFontBoldDisclaimer, XBrushes.Black, new XRect(0, ypos += 10, page.Width, page.Height), XStringFormats.TopCenter);
                    gfx.DrawString(FieldNames.MerchantCopy, baseFontReg, XBrushes.Black, new XRect(0, ypos += 15, page.Width, page.Height), XStringFormats.TopCenter);
                }
                    
                //: Write out pdf file and open it in the default viewer

                // Check for temp directory existence
                if (!Directory.Exists(_sTempFolderPath)) Directory.CreateDirectory(_sTempFolderPath);
                else PurgeOldReceipts(eventLog);

                // The suffix separates the two copies of the same transaction in the folder.
                string sCustOrMerch = "";
                if (bPrintCustomerCopy) sCustOrMerch = "C";
                else sCustOrMerch = "M";
                // The millisecond timestamp and the C or M suffix keep names from colliding when
                // both copies are made in the same second. The merchant name goes into the file
                // name with characters not allowed in file names replaced by underscores.
                string sFile = String.Join("_", (receiptData.Merchant.Name ?? "").Split(Path.GetInvalidFileNameChars())) + "_" + DateTime.Now.ToString("MM-dd-yyyy_HH.mm.ss.fff", System.Globalization.CultureInfo.InvariantCulture) + "_" + sCustOrMerch + ".pdf";
                // The file must exist at this path before the shell is asked to open it. The same
                // path is later read back from StartInfo.FileName in pdfViewer_Exited.
                pdfRcpt.Save(Path.Combine(_sTempFolderPath, sFile));

                // Starting the .pdf by file name opens it in the shell's default viewer. When a
                // process is returned, it is kept in _displayedPdfReceipts so its Exited handler
                // stays attached and can remove the file when the viewer closes.
                Process pdfViewer = Process.Start(new ProcessStartInfo()
                {
                    CreateNoWindow = false,
                    FileName = Path.Combine(_sTempFolderPath, sFile)
                });
                // Process.Start returns null when no new process is started, for instance when the
                // shell hands the file to an already running viewer. No handler is attached then,
                // and the file waits for a later purge.
                if (pdfViewer != null)
                {
                    // Without EnableRaisingEvents the Exited event is not raised, and the file
                    // would never be deleted on close.
                    pdfViewer.EnableRaisingEvents = true;
                    pdfViewer.Exited += new EventHandler(pdfViewer_Exited);
                    _displayedPdfReceipts.Add(pdfViewer);
                }

                // Reached only after the save and the launch both returned without throwing.
                bRet = true;
            }
            catch (Exception e)
            {
                if (eventLog != null)
                {
                    eventLog.WriteEntry(e.ToString());
                }
            }
            finally
            {
                // Disposes the in-memory document on success or failure; the saved file stays on
                // disk.
                if (pdfRcpt != null)
                {
                    pdfRcpt.Dispose();
                    pdfRcpt = null;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Runs when a tracked viewer exits. It drops the process from the list, disposes it, then
        /// deletes the receipt only if the file was last accessed over a minute ago. A receipt
        /// closed sooner stays on disk until a later PurgeOldReceipts call. Errors while deleting
        /// are ignored.
        /// </summary>
        private static void pdfViewer_Exited(object sender, EventArgs e)
        {
            // The sender is the Process whose Exited event was wired in ShowPdfReceipt.
            Process senderProcess = (Process)sender;
            // The path is captured here, before the process is disposed below.
            String tempFile = senderProcess.StartInfo.FileName;

            //remove from _displayedPdfReceipts collection
            _displayedPdfReceipts.RemoveAll(x => x.Id == senderProcess.Id);

            //Destroy the process
            senderProcess.Dispose();

            //delete temp receipt if older than a minute
            try
            {
                FileInfo fileInfo = new FileInfo(tempFile);
                // Uses the same one-minute threshold as PurgeOldReceipts.
                if (fileInfo.LastAccessTime < DateTime.Now.AddMinutes(-1))
                {
                    File.Delete(tempFile);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Deletes every .pdf in the receipt folder that was last accessed over a minute ago. The
        /// first failure stops the loop and is logged when eventLog is non-null.
        /// </summary>
        private static void PurgeOldReceipts(IEventLog eventLog)
        {
            // Called from ShowPdfReceipt only when the folder already existed, so a freshly
            // created folder is never scanned.
            try
            {
                // Only files directly in the folder are matched; subfolders are not searched.
                string[] files = Directory.GetFiles(_sTempFolderPath, "*.pdf");
                foreach (string file in files)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    // Example: on a call at 10:05:00, a file last accessed at 10:03:30 is deleted
                    // and one accessed at 10:04:30 is kept.
                    if (fileInfo.LastAccessTime < DateTime.Now.AddMinutes(-1))
                    {
                        fileInfo.Delete();
                    }
                }
            }
            catch (Exception e) { if (eventLog != null) eventLog.WriteEntry("PurgeOldReceipts ERROR: " + e.ToString()); }
        }
    }

    /// <summary>
    /// Data carrier filled by the caller and read by ShowPdfReceipt. Amount and TipAmount must hold
    /// parsable numbers. Most other printed strings fall back to empty when null.
    /// </summary>
    public class ReceiptFields
    {
        /// <summary>
        /// Must be non-null, because its Name is read without a check. A null Merchant makes
        /// ShowPdfReceipt log the error and return false.
        /// </summary>
        public ReceiptMerchant Merchant { get; set; }
        public string InvoiceNumber { get; set; }
        /// <summary>
        /// Compared with "02" to decide whether the chip-data block is drawn.
        /// </summary>
        public string TransType { get; set; }
        public string Type { get; set; }
        public string Account { get; set; }
        public string TransDate { get; set; }
        public string TransTime { get; set; }
        public string RefNum { get; set; }
        public string AuthCode { get; set; }
        public string TipAmount { get; set; }
        public string CashbackAmount { get; set; }
        public string BalanceAmount { get; set; }
        /// <summary>
        /// The total charged, including TipAmount. The amount line prints Amount minus TipAmount.
        /// </summary>
        public string Amount { get; set; }
        public string PartialAmount { get; set; }
        public string AppPreferredName { get; set; }
        public string AppLabel { get; set; }
        public string CardPlan { get; set; }
        public string CardType { get; set; }
        public string EmvAID { get; set; }
        public string TvrARQC { get; set; }
        public string TvrTCACC { get; set; }
        public string ARQC { get; set; }
        public string TSI { get; set; }
        /// <summary>
        /// Replaced with empty by ShowPdfReceipt when null, and printed masked to its last four
        /// characters.
        /// </summary>
        public string CardNumber { get; set; }
        public string Message { get; set; }
        public string ResponseCode { get; set; }
        public string SupplementalData { get; set; }
        public string SupplementalData2 { get; set; }
        /// <summary>
        /// Printed after RefNum. A value of "C" or "H" enables the chip-data block.
        /// </summary>
        public string PanEntry { get; set; }
        public string CvmIndicator { get; set; }
        public string IsoCode { get; set; }
    }

    /// <summary>
    /// Supplies the centered header lines, with each null part printed as empty. Name also begins
    /// the saved file name.
    /// </summary>
    public class ReceiptMerchant
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
    }
}
