/*
 * Talks to a printer through a PrinterControl object passed into each call: it sends fixed byte
 * commands to read a one-byte model ID or status byte, sends caller-supplied read commands and
 * parses the joined replies into integers, and sends caller-supplied setting commands wrapped
 * between a fixed start frame and end frame. Most reads follow one pattern: Write, RecvWait, then
 * up to three Read attempts with growing sleeps. ReadPrinterData passes its collected reply bytes
 * to AnalizeData, which walks the records and calls AnalizeParam and AnalizeParamMSW1 for each
 * field. GetPrinterSettingData builds the same framed bytes that WritePrinterSettingData sends,
 * without sending them.
 */
using TORNETIA.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace TORNETIA
{
    /// <summary>
    /// Its only state is the fixed command byte arrays, which the methods here only read.
    /// </summary>
    class CTS
    {
        // ステータス取得コマンド
        private byte[] GetPrinterStatusCmd = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x10, 0x04, 0x01 };

        /// <summary>
        /// Sent by ReadPrinterModelID, which expects exactly one reply byte and returns it as the
        /// model ID.
        /// </summary>
        byte[] GetPrinterIDCmd = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x1D, 0x49, 0x31 };

        // 設定データ送信前の先頭部
        private byte[] StartSettingCmd = new byte[] { 0x1D, 0x28, 0x45, 0x03, 0x00, 0x01, 0x49, 0x4E };

        // 設定データ送信後の後尾部
        private byte[] EndSettingCmd = new byte[] { 0x1D, 0x28, 0x45, 0x04, 0x00, 0x02, 0x4F, 0x55, 0x54 };

        /// <summary>
        /// Walks the buffer as back-to-back records, each a 0x37 header byte, a type byte and
        /// type-specific fields, and appends one value per field to the result; returns false on
        /// the first malformed record.
        /// </summary>
        private bool AnalizeData(byte[] DataBuff, int DataSize, out int[] AnalizedData)
        {
            List<int> OutList = new List<int>();
            // Assigned up front so the out parameter holds an empty array, not null, when an early
            // return reports failure.
            AnalizedData = OutList.ToArray();

            int i = 0;

            while (i < DataSize)
            {
                if (DataBuff[i] != 0x37)
                {   //'7'ヘッダ検出
                    return false;   //要求された位置にヘッダがない
                }
                i++;

                int Ofs = 0;
                int Param = 0;
                switch (DataBuff[i++])
                {
                    // An EOC record carries eight flag bytes and a zero separator, 11 bytes with
                    // header and type; flags are read from i+7 down to i, so they are output in
                    // reverse buffer order.
                    case 0x21:        // '!'EOCデータの場合
                        // EOC
                        // エラー訂正レベルの取得
                        if (!AnalizeParamMSW1(DataBuff[i + 7], out Param))
                        {
                            return false;
                        }
                        OutList.Add(Param);
                        // 代替データ使用有無の取得
                        if (!AnalizeParamMSW1(DataBuff[i + 6], out Param))
                        {
                            return false;
                        }
                        OutList.Add(Param);
                        // イレイジャー訂正禁止の取得
                        if (!AnalizeParamMSW1(DataBuff[i + 5], out Param))
                        {
                            return false;
                        }
                        OutList.Add(Param);
                        // 誤りレベル（右）の取得
                        if (!AnalizeParamMSW1(DataBuff[i + 4], out Param))
                        {
                            return false;
                        }
                        OutList.Add(Param);
                        // 誤りレベル（左）の取得
                        if (!AnalizeParamMSW1(DataBuff[i + 3], out Param))
                        {
                            return false;
                        }
                        OutList.Add(Param);
                        // エラー訂正レベル量（右）
                        if (!AnalizeParamMSW1(DataBuff[i + 2], out Param))
                        {
                            return false;
                        }
                        OutList.Add(Param);
                        // エラー訂正レベル量（左）
                        if (!AnalizeParamMSW1(DataBuff[i + 1], out Param))
                        {
                            return false;
                        }
                        OutList.Add(Param);
                        // エラー訂正レベル
                        if (!AnalizeParamMSW1(DataBuff[i], out Param))
                        {
                            return false;
                        }
                        OutList.Add(Param);
                        // Steps past the eight flag bytes so the next byte must be the zero
                        // separator.
                        i += 8;
                        if (DataBuff[i++] != 0)
                        {
                            return false;   //データセパレータ'0'なし
                        }
                        continue;

                    // Field one (up to 3 digits, ends at 0x1F) goes into Ofs and is not used here;
                    // field two (up to 5 digits, ends at 0x00) is output. Example: 0x37 0x27 '1'
                    // '2' 0x1F '3' '0' 0x00 gives Ofs 12 and appends 30.
                    case 0x27:        // '\''EOB256データの場合
                        // パラメータ数
                        if (!AnalizeParam(DataBuff, DataSize, 3, 0x1F, ref i, out Ofs))
                        {
                            return false;
                        }
                        // EOBパラメータ
                        if (!AnalizeParam(DataBuff, DataSize, 5, 0x00, ref i, out Param))
                        {
                            return false;
                        }
                        OutList.Add(Param);
                        continue;

                    // Field one is a single digit ending at 0x1F and selects how Param is
                    // adjusted; field two is up to six digits ending at 0x00.
                    case 0x33:        // '3'EOB 1×2 Dataの場合
                        // パラメータ数
                        if (!AnalizeParam(DataBuff, DataSize, 1, 0x1F, ref i, out Ofs))
                        {
                            return false;
                        }
                        // EOBパラメータ
                        if (!AnalizeParam(DataBuff, DataSize, 6, 0x00, ref i, out Param))
                        {
                            return false;
                        }
                        // データによって、実際の印字データには決められた文字コードを加えて保存。
                        if (Ofs == 4)
                        {
                            switch (Param)
                            {
                                case 0:
                                case 1:
                                    Param += 0x37;
                                    break;
                                case 7:
                                case 8:
                                    Param += 0x30;
                                    break;
                            }
                        }
                        else if (Ofs != 1)
                        {
                            Param += 0x30;
                        }
                        OutList.Add(Param);
                        continue;

                    default:
                        return false;   //不明な指示
                }
            }

            AnalizedData = OutList.ToArray();
            return true;
        }


        /// <summary>
        /// Accepts only the ASCII bytes '0' and '1' and returns their character code (0x30 or
        /// 0x31), not 0 or 1; any other byte still lands in para but false is returned.
        /// </summary>
        private bool AnalizeParamMSW1(byte Data, out int para)
        {
            para = Data;
            if (para == '0' || para == '1')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads ASCII decimal digits from pos up to Separator and builds their value. Example:
        /// '1','2',0x1F with MaxOfs 3 gives cmd 12 and moves pos forward by 3.
        /// </summary>
        private static bool AnalizeParam(byte[] DataBuff, int MaxBuffSize, int MaxOfs, byte Separator, ref int pos, out int cmd)
        {
            cmd = 0;
            if (MaxBuffSize <= pos)
            {
                return false;  //要求された位置にデータがない
            }
            int i = 0;
            while (DataBuff[pos + i] != Separator)
            {   //セパレータが発生するまで
                int Temp = DataBuff[pos + i] - '0';
                if (Temp < 0 || Temp > 9)
                {
                    return false;  //数値以外のデータ
                }
                cmd = (cmd * 10) + Temp;
                i++;
                // Checked before the next byte is read, so the separator must lie inside
                // MaxBuffSize or parsing fails.
                if (MaxBuffSize <= pos + i)
                {
                    return false;  //要求された位置にデータがない
                }
                // Allows up to MaxOfs digits: with MaxOfs 3 a fourth digit makes i 4 and fails.
                if (i > MaxOfs)
                {
                    return false;  //パラメータ数オーバー
                }
            }

            // A separator right at pos means an empty field, which is rejected.
            if (i == 0)
            {
                return false;   //要求された位置にデータがない
            }
            // Skips the digits and the separator so the caller's next parse starts on the
            // following field.
            pos += i + 1;
            return true;
        }


        /// <summary>
        /// 印字開始前にプリンタの機種情報を読み出し
        /// </summary>
        /// <param name="Comm">通信オブジェクト</param>
        /// <param name="ModelID">ModelID</param>
        /// <returns></returns>
        public bool ReadPrinterModelID(PrinterControl Comm, out byte ModelID)
        {
            ModelID = 0;

            // IDコマンド送信
            Comm.Write(this.GetPrinterIDCmd, this.GetPrinterIDCmd.GetLength(0));
            // Gives the printer time to answer before the first read.
            Comm.RecvWait(1);

            byte[] Buff;
            int Readed;
            int RetryCount = 0;
            // Makes at most three reads: no sleep before the first, 200 ms before the second, 300
            // ms before the third, then gives up.
            do
            {
                if (RetryCount >= 3)
                {
                    return false;
                }
                if (RetryCount++ > 0)
                {
                    Thread.Sleep(100 * RetryCount);
                }
                Comm.Read(1, out Buff, out Readed);
            } while (Readed == 0);
            // Any reply length other than one byte counts as failure.
            if (Readed != 1)
            {
                return false;
            }
            ModelID = Buff[0];
            return true;
        }


        /// <summary>
        /// 指定した機種IDが正しいものかチェック
        /// </summary>
        /// <param name="Comm">通信オブジェクト</param>
        /// <param name="ModelID">チェックする機種ID</param>
        /// <returns>指定した機種IDが正しいもの：〇、おかしいもの：×</returns>
        /// <remarks>必ずWriteの前に呼ぶこと!!</remarks>
        public bool CheckPrinterModelID(PrinterControl Comm, byte ModelID)
        {
            byte PrinterID;
            // A failed read and a mismatched ID show different warning messages, and both return
            // false.
            if (ReadPrinterModelID(Comm, out PrinterID) == true)
            {
                if (ModelID == PrinterID)
                {
                    return true;
                }
                else
                {
                    MessageBox.Show(Resources.Bad_ID, Resources.MBTitle_Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            else
            {
                MessageBox.Show(Resources.Failure_ID, Resources.MBTitle_Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }


        /// <summary>
        /// プリンターデータの読み出し
        /// </summary>
        /// <param name="Comm">通信オブジェクト</param>
        /// <param name="ReadData">読み出したデータ</param>
        /// <param name="ReadResult">読み出し結果</param>
        /// <returns>true:プリンタから応答を受信できた、false:応答がなかった</returns>
        public bool ReadPrinterData(PrinterControl Comm, byte[][] GetStatusCmd, out int[] ReadData, out bool[] ReadResult)
        {
            int Readed;
            List<bool> BoolList = new List<bool>();
            byte[] Buff = new byte[32];

            // Holds twelve bytes for each command; only good replies are copied in, in command
            // order.
            byte[] MasterBuff = new byte[GetStatusCmd.Length * 6 * 2];
            int MasterCount = 0;
            int Err = 0;

            for (int i = 0; i < GetStatusCmd.Length; i++)
            {
                Comm.Write(GetStatusCmd[i], GetStatusCmd[i].Length);

                int TempAddLoopCount = 1;
                // A command that starts with these three bytes and has 0x04 at index 5 adds eight
                // entries to ReadResult instead of one, so ReadResult can be longer than
                // GetStatusCmd; two plain commands plus one such command give 10 entries.
                if (GetStatusCmd[i][0] == 0x1d && GetStatusCmd[i][1] == 0x28 && GetStatusCmd[i][2] == 0x45 && GetStatusCmd[i][5] == 0x04)
                {
                    TempAddLoopCount = 8;
                }
                Comm.RecvWait(1);

                int RetryCount = 0;
                Readed = 0;
                // Same three-attempt retry as ReadPrinterModelID; after the third empty read the
                // loop breaks with Readed 0 instead of returning.
                do
                {
                    if (RetryCount >= 3)
                    {
                        break;//リトライは含めて3回まで
                    }
                    if (RetryCount++ > 0)
                    {
                        Thread.Sleep(100 * RetryCount);
                    }
                    Comm.Read(out Buff, out Readed);
                } while (Readed == 0);

                // A reply counts as good only if it is non-empty and its last byte is 0x00, which
                // AnalizeData also needs as the record separator.
                if (Readed > 0 && Buff[Readed - 1] == 0x00)
                {
                    for (int ii = 0; ii < TempAddLoopCount; ii++)
                    {
                        BoolList.Add(true);
                    }
                    Array.Copy(Buff, 0, MasterBuff, MasterCount, Readed);
                    MasterCount += Readed;
                }
                else
                {
                    for (int ii = 0; ii < TempAddLoopCount; ii++)
                    {
                        BoolList.Add(false);
                    }
                    Err++;
                }

                // One progress step per command, whether its reply was good or not.
                Comm.ProgressDialog_AddStep();
            }

            ReadResult = BoolList.ToArray();

            // Requires more than six bytes per good reply on average: with 3 commands and 1
            // failure, MasterCount must exceed 12.
            if (MasterCount > (GetStatusCmd.Length - Err) * 6)  // true:プリンタから応答を受信できた
            {
                // On a parse failure ReadData is the empty array set by AnalizeData; below the
                // byte threshold it is null.
                if (AnalizeData(MasterBuff, MasterCount, out ReadData))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            ReadData = null;
            return false;
        }

        /// <summary>
        /// プリンタデータ書込
        /// </summary>
        /// <param name="cp">通信オブジェクト</param>
        /// <param name="SetStatusCmd">書き込みコマンド</param>
        /// <returns>送信できた場合はtrue</returns>
        public bool WritePrinterRawData(PrinterControl cp, byte[][] SetStatusCmd)
        {
            // Stops at the first Write that returns nonzero, so later commands are not sent.
            bool Result = true;
            for (int i = 0; i < SetStatusCmd.Length; i++)
            {
                if (cp.Write(SetStatusCmd[i], SetStatusCmd[i].Length) != 0)
                {
                    Result = false;
                    break;
                }
            }
            return Result;
        }

        /// <summary>
        /// プリンター設定データ書込
        /// </summary>
        /// <param name="cp">通信オブジェクト</param>
        /// <param name="SetStatusCmd">書き込みコマンド</param>
        /// <returns>送信できた場合はtrue</returns>
        public bool WritePrinterSettingData(PrinterControl cp, byte[][] SetStatusCmd)
        {
            // 設定データ送信前の先頭部
            cp.Write(this.StartSettingCmd, this.StartSettingCmd.GetLength(0));
            // One progress step for the start frame, then one per setting command.
            cp.ProgressDialog_AddStep();
            // The start frame must be answered with exactly three bytes before any setting data
            // goes out; their content is not checked.
            cp.RecvWait(PortType.LPT, 600);
            byte[] Buff;
            int Readed;
            int RetryCount = 0;
            do
            {
                if (RetryCount >= 3)
                {
                    return false;
                }
                if (RetryCount++ > 0)
                {
                    Thread.Sleep(100 * RetryCount);
                }
                cp.Read(3, out Buff, out Readed);
            } while (Readed == 0);
            if (Readed != 3)
            {
                return false;
            }

            // 印字データ送信
            for (int i = 0; i < SetStatusCmd.Length; i++)
            {
                // Write results are not checked here, so true is returned once every command and
                // the end frame have been written.
                cp.Write(SetStatusCmd[i], SetStatusCmd[i].Length);
                cp.ProgressDialog_AddStep();
            }

            // 設定データ送信後の後尾部
            cp.Write(this.EndSettingCmd, this.EndSettingCmd.GetLength(0));

            return true;
        }

        /// <summary>
        /// Returns the 8-byte start frame, each command in order, then the 9-byte end frame; two
        /// commands of 5 and 7 bytes give 29 bytes.
        /// </summary>
        public byte[] GetPrinterSettingData(byte[][] SetStatusCmd)
        {
            using (var stream = new MemoryStream())
            {
                // 設定データ送信前の先頭部
                stream.Write(this.StartSettingCmd, 0, this.StartSettingCmd.GetLength(0));

                // 印字データ送信
                for (int i = 0; i < SetStatusCmd.Length; i++)
                {
                    stream.Write(SetStatusCmd[i], 0, SetStatusCmd[i].Length);
                }

                // 設定データ送信後の後尾部
                stream.Write(this.EndSettingCmd, 0, this.EndSettingCmd.GetLength(0));

                return stream.ToArray();
            }
        }

        /// <summary>
        /// True means exactly one status byte came back; status holds that byte (0 when none came).
        /// </summary>
        public bool GetRealtimeStatus(PrinterControl Comm, out byte status)
        {
            status = 0;
            Comm.Write(GetPrinterStatusCmd, GetPrinterStatusCmd.Length);
            Comm.RecvWait(1);

            byte[] Buff;
            int Readed;

            // A single read with no retry, unlike ReadPrinterModelID.
            Comm.Read(1, out Buff, out Readed);
            if (Readed == 1)
            {
                status = Buff[0];
                return true;
            }
            else
            {
                return false;
            }
        }

        // 印刷の次処理に移行できるようになるまで待つ関数
        public bool WaitPrinterReady(PrinterControl Comm)
        {
            bool GotStatus = false;
            byte status;

            int RetryCount = 0;
            // Queries up to 100 times, 100 ms apart (about 9.9 s of sleep in all), and returns
            // true as soon as any status byte arrives; the byte's value is not examined.
            do
            {
                if (RetryCount >= 100)
                {
                    return false;
                }
                if (RetryCount++ > 0)
                {
                    Thread.Sleep(100);
                }
                GotStatus = this.GetRealtimeStatus(Comm, out status);
            } while (GotStatus == false);

            return true;
        }

    }

}
