/*
 * Translates text by character substitution. The first character picks a starting point in a
 * stored key table. Each later character is replaced by the key character at the position where it
 * appears in a second stored table, and the result is then proper-cased. Any failure is logged
 * through the supplied library object and yields null.
 */
using System;
using Microsoft.VisualBasic;
using System.Data;
using System.Text.RegularExpressions;

namespace globalmarginreporting
{
    public partial class globalmargin : BLL.BllDisposable
    {
        private string TranslateText(string text, int mode, Ldcommon.ldclasslibrary library)
        {
            try
            {
                string key = null;
                string keySource = null;
                string keyCharSource = null;
                int keyStart = 0;
                int y = 0;
                int x = 0;
                string pickStr = null;
                int intPick = 0;
                string newChar = null;
                keySource = EmbeddedResources.StringTable.ReadString(255584);
                keyCharSource = EmbeddedResources.StringTable.ReadString(255703);
                // This is the 1-based position of the text's first character in the key table, or
                // 0 when it is absent. Empty text makes Substring throw, so the method returns
                // null.
                keyStart = Microsoft.VisualBasic.Strings.InStr(keySource, text.Substring(0, 1), Microsoft.VisualBasic.CompareMethod.Binary);
                // Doubling the table lets the 59-character window taken from any start wrap around
                // to the table's beginning.
                keySource = keySource + keySource;
                // When the first character is not found, the table stays doubled and unrotated.
                if (keyStart > 0)
                {
                    keySource = keySource.Substring(keyStart - 1, 59);
                }
                key = "";
                y = Microsoft.VisualBasic.Strings.Len(text) - 1;
                // The loop starts at index 1, so the first character only selects the rotation and
                // the output is one character shorter than the input.
                for (x = 1; x <= y; x++)
                {
                    pickStr = Microsoft.VisualBasic.Strings.UCase(text.Substring(x, 1));
                    intPick = Microsoft.VisualBasic.Strings.InStr(keyCharSource, pickStr, Microsoft.VisualBasic.CompareMethod.Binary);
                    if (intPick != 0)
                    {
                        newChar = keySource.Substring(intPick - 1, 1);
                    }
                    else
                    {
                        // Unmapped characters pass through upper-cased, and ProperCase below
                        // changes their case again.
                        newChar = pickStr;
                    }

                    key = key + newChar;
                }
                key = Microsoft.VisualBasic.Strings.StrConv(key, Microsoft.VisualBasic.VbStrConv.ProperCase, 0);
                return key;
            }
            catch (Exception fException)
            {
                // This stays 0 when the stack trace has no matching line marker.
                int lineNum = 0;
                if (Regex.IsMatch(fException.StackTrace, EmbeddedResources.StringTable.ReadString(30175)))
                {
                    if (Regex.Match(fException.StackTrace, EmbeddedResources.StringTable.ReadString(30175)).Index > 0)
                    {
                        int.TryParse(Regex.Match(fException.StackTrace.Substring(fException.StackTrace.IndexOf(EmbeddedResources.StringTable.ReadString(30186), 0) + 6), @"\d+").Value, out lineNum);
                    }
                }
                library.gcErrormessage = EmbeddedResources.StringTable.ReadString(30199) + fException.Message + System.Environment.NewLine + EmbeddedResources.StringTable.ReadString(30246) + System.Reflection.MethodBase.GetCurrentMethod().Name + EmbeddedResources.StringTable.ReadString(30265) + lineNum.ToString();
                // Closes the shared connection if it is still open when a failure is logged.
                if (library.gcConn.State == System.Data.ConnectionState.Open)
                {
                    library.gcConn.Close();
                }
                library.WriteToErrorLog(EmbeddedResources.StringTable.ReadString(255822) + System.Reflection.MethodBase.GetCurrentMethod().Name, fException.StackTrace, library.gcErrormessage, library.gcFirmnumber, library.gcUserid + library.gcLoginipaddress, "");
                return null;
            }
        }
    }
}
