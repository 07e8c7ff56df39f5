/*
 * Static helpers for the import: replacing the import file with the generated report, reading the
 * current Windows account name, and reformatting dates, amounts and whitespace.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Security.AccessControl;


namespace NIS_Space
{
    public class Utility
    {
        /// <summary>
        /// Copies the report over the input, overwriting it, then deletes the report. All
        /// exceptions are swallowed: if the copy fails, the input stays as it was and the report
        /// stays behind.
        /// </summary>
        public static void OverWriteImportFile(string output, string input)
        {
            try
            {
                System.IO.File.Copy(output, input,true);
                System.IO.File.Delete(output);
            }
            catch(Exception){}
        }
          public static string GetWindowUserName()
        {
            return System.Security.Principal.WindowsIdentity.GetCurrent().Name;
        }
   
        /// <summary>
        /// An empty string is returned unchanged; otherwise the date is parsed under the current
        /// culture and written without zero padding, e.g. "2015-03-12" gives "3/12/2015".
        /// </summary>
        public static string TrimCheckDate(string checkDate)
        {

            string can_checkDate = checkDate;

            if (checkDate != "")
            {
                DateTime dt = Convert.ToDateTime(checkDate);
                int month = dt.Month;
                int day = dt.Day;
                int year = dt.Year;
                can_checkDate = month + "/" + day + "/" + year;
            }
            return can_checkDate;
        }


        /// <summary>
        /// A trailing minus marks a negative value; every minus is removed and a point goes before
        /// the last two digits, e.g. "12345-" gives "-123.45" and "500" gives "5.00". Shorter
        /// inputs throw.
        /// </summary>
        public static string TrimAmount(string stringAmount)
        {
            if (stringAmount.EndsWith("-"))
            {
                stringAmount = stringAmount.Replace("-", string.Empty);
                stringAmount = "-" + stringAmount.Substring(0, stringAmount.Length - 2) + "." + stringAmount.Substring(stringAmount.Length - 2);
            }
            else
            {
                stringAmount = stringAmount.Substring(0, stringAmount.Length - 2) + "." + stringAmount.Substring(stringAmount.Length - 2);
            }
            return stringAmount;
        }
        public static string TrimSpace(string text)
        {
            // Collapses each run of whitespace, tabs and newlines included, into one space.
            return Regex.Replace(text, @"\s+", " ");
        }


    }
}
