/*
 * Reads a tab-separated payment file, groups its lines by check number and rewrites that same file
 * as a tilde-separated report with one header record per check, each followed by its detail lines.
 * ParseFile does all the work in one pass. It fills lineList with one CheckEntity per line, then
 * groups those into ResultEntity objects in checkList. For each check it takes header fields from
 * the group's first line and detail lines from every line, totals the sign-flipped amounts and
 * pads overflow pages. Output goes to output.txt in the working directory, which replaces the
 * import file only after every check was written without an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.SqlClient;
using System.Configuration;

 

namespace NIS_Space
{
    public class ImportFile
    {
        /// <summary>
        /// Both streams are fields so the finally block can close whichever of them was opened
        /// before a failure.
        /// </summary>
        private StreamReader streamReader = null;
        private StreamWriter streamWriter = null;
        /// <summary>
        /// Relative path, so the temporary report lands in the current working directory, not next
        /// to the import file.
        /// </summary>
        private string output = "output.txt";
        private string pathName;
        private string line;
        private string userName;
        private List<string> HeaderList = null;
        /// <summary>
        /// lineList and checkList are never cleared, so each instance takes a single ParseFile
        /// call; a second call would regroup and rewrite the first file's lines as well.
        /// </summary>
        private List<CheckEntity> lineList = new List<CheckEntity>();
        private List<ResultEntity> checkList = new List<ResultEntity>();
        /// <summary>
        /// Overwritten for every check and read back into that check's header, so it holds only the
        /// last check's date after the loop.
        /// </summary>
        private string can_checkDate = "";
        private string bank_idC = "";


        /// <summary>
        /// Read once when the type is first used; Convert.ToString turns a missing entry into an
        /// empty string instead of throwing.
        /// </summary>
        public static string connectionString = Convert.ToString(ConfigurationManager.ConnectionStrings["CONNSTR"]);

        public void ParseFile()
        {
            // Get the command lines that is input: the pathName of import file
            String[] cmdLines = System.Environment.GetCommandLineArgs();

            // Only the program name is present, so a fixed file name in the working directory is
            // used.
            if (cmdLines.Length == 1)
            {
                pathName = "Payment_03122015_CA01C.DAT";
            }
            else
            {
                // The raw command line is used rather than the args array so a path with spaces
                // survives; everything after the first space following ".exe", in any case, is
                // taken as the path (after the first space at all when the name has no ".exe").
                pathName = System.Environment.CommandLine;

                int index = Math.Max(0, pathName.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase));
                pathName = pathName.Substring(index);
                pathName = pathName.Substring(pathName.IndexOf(" ")+1);
             }
       
            // A missing file ends the method silently: nothing is read, written or overwritten.
            if (File.Exists(pathName))
            {
                try
                {
                    // Both settings are strings (defaults 20 and 90), and int.Parse throws on a
                    // non-numeric value before any stream is opened.
                    string numberOfFirstPage = Properties.Settings.Default.NumberOfFirstPage;
                    int firstPage = int.Parse(numberOfFirstPage);

                    string numberOfLines = Properties.Settings.Default.NumberOfLines;
                    int perPage = int.Parse(numberOfLines);
                    userName = Utility.GetWindowUserName();
                    streamReader = new StreamReader(pathName);
                    // Append is false, so any earlier output.txt is truncated before reading
                    // starts.
                    streamWriter = new StreamWriter(output, false);



                    while ((line = streamReader.ReadLine()) != null)
                    {

                        string separator = "\t";
                        string[] fields = line.Split(separator.ToCharArray());
                        // The check number is taken untrimmed, so the same number with different
                        // padding forms separate groups. Each line also needs at least 34 fields,
                        // since the detail loop reads index 33.
                        string checkNo =  fields[18];
                       CheckEntity ce = new CheckEntity(checkNo, fields);
                        lineList.Add(ce);
                    }

                    // Group by check number in this import file
                    var groups = from p in lineList
                                 group p.Fields by p.CheckNo into g
                                 select new { CheckNo = g.Key, Fields = g.ToList() };

                    // The grouping query runs here; it keeps groups in order of each check
                    // number's first appearance and the lines inside a group in file order, so the
                    // report follows input order.
                    foreach (var group in groups)
                    {
                        string checkNo = group.CheckNo;

                        var fields = group.Fields;

                        ResultEntity re = new ResultEntity(checkNo, fields);
                        checkList.Add(re);
                    }


                    for (int i = 0; i < checkList.Count; i++)
                    {
                        ResultEntity re = checkList[i];
                        List<string[]> fields = re.Fields;

                        // The group's first line supplies every header field; other lines of the
                        // same check are used only for their detail columns.
                        string[] aline = fields[0];
                        string rawLine = "";
                        for (int j = 0; j < aline.Length; j++)
                        {
                            rawLine = rawLine + aline[j] + "~";  
                        }

                        // comp_id, bank_id and bank_id_raw all start as column 3; only bank_id may
                        // be replaced below.
                        string comp_id = aline[3].Trim();
                        string bank_id = aline[3].Trim();
                        string bank_id_raw = aline[3].Trim();

                        string currency=aline[20].Trim();

                        // For CA01, the bank code depends on currency: CAD gives CA01C, anything
                        // else CA01U. bank_id_raw keeps the raw value.
                        if (bank_id_raw == "CA01")
                        {
                            if (currency == "CAD")
                                bank_idC = "CA01C";
                            else
                                bank_idC = "CA01U";
                            bank_id = bank_idC;
                        }
                        
                        string stockvName = aline[4].Trim();
                        string vendorName = aline[5].Trim();
                        string addr1 = aline[8].Trim();
                        string addr2 = aline[9].Trim();
                        string addr3 = aline[10].Trim();//country
                        string addr4 = aline[11].Trim();
                        string ven2_ad = aline[7].Trim();
                        // Joins columns 9, 8 and 11 with spaces, so this value is never empty at
                        // this point.
                        string ven3_ad = addr2 + " " + addr1 + " " + addr4;
                        string ven4_ad = "";
                        // The country in column 10 becomes the last address line unless it is US,
                        // compared ignoring case.
                        if (!addr3.Equals("US", StringComparison.OrdinalIgnoreCase))
                        {
                            ven4_ad = addr3;
                        }
                        // Empty address slots are closed up: with ven2 "", ven3 "A B C" and ven4
                        // "CA", the result is "A B C", "CA", "".
                        if (string.IsNullOrEmpty(ven2_ad))
                        {
                            ven2_ad = ven3_ad;
                            ven3_ad = ven4_ad;
                            ven4_ad = "";
                        }
                        // ven3_ad can be empty only after the shift above with a US country; the
                        // empty slot then moves to the end.
                        if (string.IsNullOrEmpty(ven3_ad))
                        {
                            ven3_ad = ven4_ad;
                            ven4_ad = "";
                        }

                        string checkNo = aline[18].Trim();
                        string checkAmount = aline[19].Trim().Replace("-", "");  

                        string doc_cur = aline[12].Trim(); //doc_cur
                        string doc_exch = aline[13].Trim(); //doc_exch
                        string ck_type = aline[15].Trim();// check type

                        string rec_id = aline[0].Trim();

                        // For a ten-character rec_id such as "03.12.2015" this is Substring(2, 1)
                        // = ".", so the date becomes "2015-03-12"; any other separator is assumed
                        // to be "/". A rec_id shorter than 9 characters throws here.
                        string dateSeparator = rec_id.Substring(2, rec_id.Length - 9);
                        if (dateSeparator == ".")

                            this.can_checkDate = rec_id.Split('.')[2] + "-" + rec_id.Split('.')[0] + "-" + rec_id.Split('.')[1];
                        else
                            this.can_checkDate = rec_id.Split('/')[2] + "-" + rec_id.Split('/')[0] + "-" + rec_id.Split('/')[1];

                        string tcl_reference = can_checkDate;//Tcl_reference
                        // The currency value is repeated as ven_id in the header.
                        string ven_id = currency;

                        List<string> detailLines = new List<string>();
                        List<string> overflowLines = new List<string>();
                        List<string> continuationPage = new List<string>();
                        List<string> firstPageLines = new List<string>();

                       double totAmount = 0;
                       double totDiscountAmount = 0;
                       double totNetAmount = 0;

                       // Every line of the check, the first one included, produces one detail
                       // line, and its amounts feed the check totals.
                       for (int j = 0; j < fields.Count; j++)
                        {
                            string[] field = fields[j];
                            string invoiceNo = field[25].Trim();
                            string invDate = field[26].Trim();
                            string cr = field[27].Trim();
                            string dr = field[28].Trim();
                           
                            string amount = field[29].Trim(); //doc_amt
                            // The sign of each amount is inverted: "-12.50" becomes "12.50" and
                            // "8.00" becomes "-8.00". Discount and net amounts follow the same
                            // rule.
                            if (amount.StartsWith("-"))
                            {
                                amount = amount.Replace("-", "").Trim();
                            }
                            else
                            {
                                amount = "-" + amount;
                            }
                            // Double.Parse uses the current culture and throws on an empty or
                            // malformed amount, which stops the run and leaves the import file as it was.
                            totAmount = totAmount + Double.Parse(amount);
                            string discountAmount = field[31].Trim();//dsc_amt
                            if (discountAmount.StartsWith("-"))
                            {
                                discountAmount = discountAmount.Replace("-", "").Trim();
                            }
                            else
                            {
                                discountAmount = "-" + discountAmount;
                            }
                            totDiscountAmount = totDiscountAmount + Double.Parse(discountAmount);

                            string netAmount = field[33].Trim();//net_doc_amt
                            if (netAmount.StartsWith("-"))
                            {
                                netAmount = netAmount.Replace("-", "").Trim();

                            }
                            else
                            {
                                netAmount = "-" + netAmount;

                            }
                            totNetAmount = totNetAmount + Double.Parse(netAmount);
                            

                            // A detail line is "D~" plus seven fields, each followed by a tilde.
                            string detailLine = "D~" + invoiceNo + "~" + invDate + "~" + cr + "~" + dr + "~" + amount + "~" + discountAmount + "~" + netAmount + "~";

                            detailLines.Add(detailLine);

                        }

                        // The net total is recomputed as gross minus discount, replacing the sum
                        // of column 33. For example, flipped amounts totalling 100 with discounts
                        // of 2 give 98.
                        totNetAmount = totAmount - totDiscountAmount;

                        DateTime currentTime = DateTime.Now;
                        string dateString = currentTime.ToString("yyyyMMdd");
                        string timeString = currentTime.ToString("HHmmss");
                        // Built per check from the current clock as yyyyMMdd_HHmmss plus column 1,
                        // so checks in one run can get different values if a second passes between
                        // them.
                        string tox_folder = dateString +"_" + timeString + "_"   + aline[1];

                        // Doubles are concatenated with their default culture-dependent ToString,
                        // so the decimal separator follows the machine locale and a whole value
                        // such as 98 is written without decimals.
                        string header_line = "H~" + checkNo + "~" + tcl_reference + "~" + stockvName + "~" + vendorName +
                                                        "~" + ven2_ad + "~" + ven3_ad + "~" + ven4_ad + "~" + totAmount + "~" + totDiscountAmount
                                                        + "~" + totNetAmount + "~" + doc_exch + "~" + doc_cur + "~" + ck_type + "~" + currency + "~" +
                                                        comp_id + "~" + bank_id + "~" + bank_id_raw + "~" + can_checkDate + "~" + tox_folder + "~" + ven_id + "~";

                        // Has the same eight tildes as a detail line with all fields empty, so
                        // padding rows keep the column layout.
                        string blank_line = "D~~~~~~~~";


                        // With the default settings of 20 and 90, a check with 25 detail lines
                        // keeps 20 for the first page. Its 5 remaining lines are padded with 85
                        // blank lines to fill one 90-line continuation page. Checks with 20 lines
                        // or fewer skip this block.
                        if (detailLines.Count > firstPage)  // more lines than fit on page 1 
                        {

                            for (int m = 20; m < detailLines.Count; m++)
                            {

                                overflowLines.Add(detailLines[m]);
                            }
                            // Overflow that already reaches perPage lines gets no padding; for
                            // example, 115 detail lines leave 95 overflow lines written as they
                            // are.
                            if (overflowLines.Count < perPage)

                            {
                                int blankCount = perPage - overflowLines.Count;

                                for (int j = 0; j < blankCount; j++)
                                {
                                    overflowLines.Add(blank_line);

                                }
                            }
                            for (int j = 0; j < overflowLines.Count; j++)
                            {
                                continuationPage.Add(overflowLines[j]);

                            }


                            // The first 20 detail lines are kept aside so detailLines can be
                            // rebuilt as the first page followed by the continuation lines.
                            for (int j = 0; j < 20; j++)
                            {
                                firstPageLines.Add(detailLines[j]);

                            }
                            detailLines.Clear();

                            for (int j = 0; j < 20; j++)
                            {

                                detailLines.Add(firstPageLines[j]);
                            }

                            for (int j = 0; j < continuationPage.Count; j++)
                            {

                                detailLines.Add(continuationPage[j]);


                            }
                            for (int j = 0; j < continuationPage.Count; j++)
                            {
                                detailLines.Add(continuationPage[j]);
                            }
                        }
                        string to_continue = "";
                        // Any check whose rebuilt detail list exceeds 20 lines carries the
                        // continuation marker in its footer.
                        if (detailLines.Count > 20)
                        {
                            to_continue = "********** TO BE CONTINUED **********";  

                        
                        }

                        // The footer is appended to the header on the same line, so each H record
                        // carries the three totals twice.
                        string footer_line =  to_continue + "~" + totAmount + "~" + totDiscountAmount
                                                        + "~" + totNetAmount + "~" ;
                        string checkRecord = header_line + footer_line ;

                        // Each check produces one H line followed immediately by all of its D
                        // lines.
                        streamWriter.WriteLine(checkRecord);

                        // write details into export file
                        for (int j = 0; j < detailLines.Count; j++)
                        {
                            streamWriter.WriteLine(detailLines[j]);
                        }
                       
                         detailLines.Clear();
                         overflowLines.Clear();
                         continuationPage.Clear();
                         firstPageLines.Clear();
                       
                   }
                }
                // Errors are passed on to the caller once the streams are closed, and the
                // import file is left as it was.
                finally
                {
                    // The streams are closed here on success or failure; an exception still
                    // propagates and skips the overwrite below.
                    if (streamReader != null)
                        streamReader.Close();
                    if (streamWriter != null)
                        streamWriter.Close();
                }
                // Reached only when every check was written; output.txt then replaces the import
                // file.
                NIS_Space.Utility.OverWriteImportFile(output, pathName);
            }
            else
            {
            }
        }
    }
}
