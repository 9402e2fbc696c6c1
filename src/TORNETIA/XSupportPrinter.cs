/*
 * Builds the list of supported printers from the XML files in the Printer folder under the startup
 * path. UpdateList gets the .xml paths from GetFileNames and reads the commands attributes of each
 * through GetXmlInformation. Entries with all key fields filled go to AddList, which keeps one
 * entry per model name, the one with the highest version. The list is then sorted through
 * CompareTo, which orders model names in natural order so embedded numbers compare by value. Files
 * that are not well-formed XML are skipped silently, while other read errors show a warning and
 * skip the file.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Xml;


namespace TORNETIA
{
    public class XPrinterInfo : System.IComparable
    {
        /// <summary>
        /// Full path of the XML file this entry was read from.
        /// </summary>
        public string sFileName;

        //commandsタグ
        public string sVersion;             // version           XMLバージョン
        public byte bModelId;               // modelid           レシートIDおよびスタンドIDデフォルト値
        public string sPrinter;	            // printer           型番型番
        public string sType;		        // type              １：サーマルヘッド　２：自社２インチドットヘッド　３：自社３インチドットヘッド
        public string sDriver;	            // driver            WindowsプリンタドライバID
        /// <summary>
        /// The driver attribute split at commas and trimmed, and UpdateList requires its first item
        /// to be non-empty.
        /// </summary>
        public string[] sDrivers;
        public string sFontBHeight;	        // fontbheight
        public string sUserFontUpdateTime;	// userfontupdatetime	ローカル辞書ファイル(user.fnt,user_b.fnt) の更新日時
        public string sMaintenanceCounter;	// maintenancecounter	今後どのプリンタでもメンテナンスカウンターは持つため空白
        public string sBluetooth;	        // bluetooth	メンテナンスカウンター機能非対応時、Bluetooth対応と言う仕様を読み替えて本コマンドに対応させている（自社２インチは左システムカウンター機能で対応するため不要）
        public string sNoCutter;	        // cutter	メンテナンスカウンター機能非対応時、対応カッターと言う仕様を読み替えて本コマンドに対応させている（自社２インチは左システムカウンター機能で対応するため不要）
        public string sNoBuzzer;	        // buzzer	メンテナンスカウンター機能非対応時、対応ブザーと言う仕様を読み替えて本コマンドに対応させている（自社２インチは左システムカウンター機能で対応するため不要）
        public string sNoDrawer;	        // drawer	メンテナンスカウンター機能非対応時、対応ドロアと言う仕様を読み替えて本コマンドに対応させている（自社２インチは左システムカウンター機能で対応するため不要）
        
        /// <summary>
        /// List.Sort in UpdateList uses this to order entries by model name. The cast throws if obj
        /// is another type.
        /// </summary>
        public int CompareTo(object obj)
        {
            return compare(sPrinter, ((XPrinterInfo)obj).sPrinter);
        }

        private static bool isDigit(char c)
        {
            return c >= '0' && c <= '9';
        }
        /// <summary>
        /// Reads the digit run that starts at pos as an int and moves pos to the first non-digit.
        /// The caller only comes here when a[pos] is a digit, so the substring is never empty. A
        /// run too long for int makes int.Parse throw.
        /// </summary>
        private static int extractNumber(string a, ref int pos)
        {
            int p = pos;
            while (p < a.Length && isDigit(a[p]))
                p++;
            int n = int.Parse(a.Substring(pos, p - pos));
            pos = p;
            return n;
        }

        /*
        <summary>自然順アルゴリズムを用いて2つの文字列を比較する
        (数字#bの数字部分を数値とみなして大小比較を行う)例 1 < 5 < 10 < 100 < 1000</summary>
        <param name="a">文字列</param>
        <param name="b">文字列</param>
        <returns>比較した結果。aが大きければブラス、
        同一ならゼロ、bが大きければマイナス</returns>*/
        public static int compare(string a, string b)
        {
            int iA = 0, iB = 0;
            int lenA = a.Length, lenB = b.Length;
            // a == bなら0
            // a < bなら-, a > bなら+
            for (; iA < lenA && iB < lenB; iA++, iB++)
            {
                char cA = a[iA], cB = b[iB];
                //双方が数字でない場合は「文字コード順」で比較する。
                if (isDigit(cA) == false || isDigit(cB) == false)
                {
                    // This branch also runs when only one side is a digit, so '5' against 'A'
                    // gives 53 - 65 = -12.
                    int v = cA - cB; //cAとcBの文字コードの距離
                    if (v != 0) return v;
                }
                //双方が数字の場合は、数字部分を「数値」とみなして大小比較を行う
                else
                {
                    // Both indexes jump past their whole digit runs, so 'A10' against 'A9'
                    // compares 10 with 9 and returns 1, even though '1' is below '9' by character
                    // code.
                    int n0 = extractNumber(a, ref iA);
                    int n1 = extractNumber(b, ref iB);
                    var temp = n0 - n1;
                    if (temp != 0) return temp;
                    // Step back one so the loop increment lands on the first character after each
                    // number instead of skipping it.
                    iA--;
                    iB--;
                }
            }
            // Every compared part was equal, so the string with more unread characters is larger:
            // 'AB' against 'ABC' gives 0 - 1 = -1. Numbers with leading zeros compare equal, as
            // with '07' and '7', which gives (2 - 2) - (1 - 1) = 0.
            return (lenA - iA) - (lenB - iB);
        }
    }

    public class XSupportPrinter
    {
        /// <summary>
        /// Rebuilt from empty on each UpdateList call, leaving one entry per model name, sorted.
        /// </summary>
        public List<XPrinterInfo> xPrtInfoList = new List<XPrinterInfo>();
        public XPrinterInfo SelectedPrtInfo;

        public int UpdateList()
        {
            xPrtInfoList.Clear();

            string[] sFiles;

            // Only an extension exactly equal to '.xml' matches, so '.XML' files are left out. A
            // folder that cannot be entered gives an empty array.
            sFiles = GetFileNames(Application.StartupPath + "\\Printer", ".xml");

            foreach (string s in sFiles)
            {
                XPrinterInfo xPrtInfo = GetXmlInformation(s);
                if (xPrtInfo != null)
                {
                    // modelid passes through a byte cast, so any value that truncates to 0 also
                    // rejects the file.
                    if (xPrtInfo.sVersion.Length > 0 && xPrtInfo.bModelId > 0 && 
                        xPrtInfo.sPrinter.Length > 0 && xPrtInfo.sType.Length > 0 && 
                        xPrtInfo.sDriver.Length > 0 && xPrtInfo.sDrivers[0].Length > 0)
                    {
                        AddList(xPrtInfo);
                    }
                }
            }

            // ファイルによって編集日時が異なると、サポートプリンタ設定のList順が不規則になるため、型番順にソートする
            xPrtInfoList.Sort();

            // Number of distinct printer models now listed.
            return xPrtInfoList.Count;
        }

        private void AddList(XPrinterInfo xprtInfo)
        {
            foreach (XPrinterInfo x in xPrtInfoList)
            {
                //XML情報が重複したら、Xmlのバージョンが大きい方のみをXPrinterInfoListへ入れる
                if (x.sPrinter == xprtInfo.sPrinter)
                {
                    // The version is compared in natural order, so 1.10 is above 1.9. An equal or
                    // lower version keeps the entry already listed.
                    if (XPrinterInfo.compare(xprtInfo.sVersion, x.sVersion) > 0)
                    {
                        // Leaving the loop right after Remove avoids going on with a modified
                        // list, which would throw. The newer entry is then added below.
                        xPrtInfoList.Remove(x);
                        break;
                    }
                    return;
                }
            }
            xPrtInfoList.Add(xprtInfo);
        }

        private XPrinterInfo GetXmlInformation(string sFileName)
        {
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, external entities and DTDs named in the file are not fetched.
            xDoc.XmlResolver = null;
            XPrinterInfo xPrtInfo = new XPrinterInfo();

            //
            // XMLファイルからプリンタ情報を取得する
            //
            try
            {
                xDoc.Load(sFileName);

                xPrtInfo.sFileName = sFileName;
                xPrtInfo.sVersion = Set_CTS.GetAttributeValue(xDoc, "//commands", "version");
                // The byte cast keeps only the low 8 bits, so 256 becomes 0 and UpdateList later
                // rejects the file.
                xPrtInfo.bModelId = (byte)Set_CTS.ConvStrToInt(Set_CTS.GetAttributeValue(xDoc, "//commands", "modelid"));
                xPrtInfo.sPrinter = Set_CTS.GetAttributeValue(xDoc, "//commands", "printer");
                xPrtInfo.sType = Set_CTS.GetAttributeValue(xDoc, "//commands", "type");
                xPrtInfo.sDriver = Set_CTS.GetAttributeValue(xDoc, "//commands", "driver");
                xPrtInfo.sFontBHeight = Set_CTS.GetAttributeValue(xDoc, "//commands", "fontbheight");
                xPrtInfo.sUserFontUpdateTime = Set_CTS.GetAttributeValue(xDoc, "//commands", "userfontupdatetime");
                xPrtInfo.sMaintenanceCounter = Set_CTS.GetAttributeValue(xDoc, "//commands", "maintenancecounter");
                xPrtInfo.sBluetooth = Set_CTS.GetAttributeValue(xDoc, "//commands", "bluetooth");
                xPrtInfo.sNoCutter = Set_CTS.GetAttributeValue(xDoc, "//commands", "cutter");
                xPrtInfo.sNoBuzzer = Set_CTS.GetAttributeValue(xDoc, "//commands", "buzzer");
                xPrtInfo.sNoDrawer = Set_CTS.GetAttributeValue(xDoc, "//commands", "drawer");

                //sDriverに複数ドライバがカンマ区切りで入っているのを、分離する
                xPrtInfo.sDrivers = xPrtInfo.sDriver.Split(',');
                // For example 'DrvA, DrvB' becomes 'DrvA' and 'DrvB'. An empty attribute yields
                // one empty item, which UpdateList rejects.
                for (int n = 0; n < xPrtInfo.sDrivers.Length; n++) xPrtInfo.sDrivers[n] = xPrtInfo.sDrivers[n].Trim();
            }
            catch (XmlException)
            {
                //XMLとして正しくないので、とりあえずエラーは出さずに無視
                xPrtInfo = null;
            }
            catch (Exception e)
            {
                // Other failures, such as a file that cannot be read, show a warning and the file
                // is skipped.
                MessageBox.Show(e.Message, Properties.Resources.MBTitle_Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                xPrtInfo = null;
            }

            return (xPrtInfo);

        }

        /// <summary>
        /// Returns full paths of the files in sFolder whose extension matches sExtension exactly,
        /// case included. It lists them by switching the process-wide current directory to sFolder,
        /// enumerating '.', and switching back. If the folder cannot be entered, it returns an
        /// empty array and leaves the directory unchanged.
        /// </summary>
        public static string[] GetFileNames(string sFolder, string sExtension)
        {
            ArrayList myAL = new ArrayList();

            //フォルダにあるファイル名をすべて取得する
            string pwd = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = sFolder;
            }
            catch (Exception)
            {
                return ((string[])myAL.ToArray(typeof(string)));
            }
            // '.' resolves against the directory set above. FullName gives absolute paths, so they
            // stay valid after the old directory is restored.
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(@".");
            foreach (System.IO.FileInfo f in di.GetFiles())
            {
                if (f.Extension == sExtension)
                {
                    myAL.Add(f.FullName);
                }
            }
            Environment.CurrentDirectory = pwd;

            return ((string[])myAL.ToArray(typeof(string)));
        }

    }
}
