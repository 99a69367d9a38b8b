/*
 * Pulls sample blocks from the USB device and turns them into logged records and chart traces,
 * keeping running statistics for both. Raw samples are 4 bytes each: a big-endian signed voltage,
 * then a big-endian current word that Decode expands. Receive_log_loop and Data_to_Display both
 * read the shared RX_data_buff. Receive_log_loop averages samples into records, appends them to
 * the log file and rewrites summary doubles in that file's header. ChartUpdate runs
 * Chart_refresh_loop on the UI thread, which counts Display_Pack_index down and hands each step to
 * Data_to_Display. Data_to_Display builds 2000 chart points, searches for a trigger edge and
 * redraws Main_Chart, while Get_SN reads the serial, version and voltage coefficient and is also
 * used to reconnect.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace PowerTracer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Reads ten blocks into RX_data_buff after any samples carried over from the previous
        /// call, then turns every S_index raw samples into one averaged record. The records are
        /// appended to the log file and the header statistics are rewritten. Samples that do not
        /// fill a whole group are moved to the front of the buffer and counted in RX_Data_Offset,
        /// so the next call keeps them ahead of its new data.
        /// </summary>
        void Receive_log_loop()
        {
            int new_data_length = 0;

            int Log_Receive_length = 10000;
            double Current = 0;
            double Voltage = 0;
            double Power = 0.0;
            Int16 T_Voltage = 0;
            int Voltage_t = 0;
            int S_index = 1;

            byte[] V_data = new byte[2] { 0, 0 };
            byte data_index = 10;

            int Rx_length = 0;
            // Output records use the same 4-byte layout as raw samples, so 40000 bytes hold at
            // most 10000 records per call.
            byte[] WV_value = new byte[40000];

            // The loop counter is passed by ref as the block number. Each read asks for 4002 bytes
            // but the next block starts only 4000 bytes later, so blocks 0 to 8 lose their two
            // trailing bytes to the following block. Only the last block's trailing pair survives.
            for (byte i = 0; i < 10; i++)
            {
                // RX_Data_Offset counts carried samples, so shifting it left by 2 turns it into
                // bytes and new data lands right after them.
                if (4002 == Get_PT_Data(0x81, 1, 1, 1, ref i, ref RX_data_buff[i * 4000 + (RX_Data_Offset << 2)], 4000 + 2, 20))
                {
                    USB_Conn_Status = 1;
                    if (i == 9)
                    {
                        // The surviving trailing pair is a big-endian count of new samples, and
                        // adding the carried samples gives the total to process. Example: bytes
                        // 0x27 0x10 with 3 carried samples give 10000 + 3 = 10003. If block 9
                        // fails, new_data_length stays 0, no records are made and the carry resets
                        // to 0.
                        new_data_length = RX_data_buff[40000 + RX_Data_Offset * 4] * 256 + RX_data_buff[40001 + RX_Data_Offset * 4] + RX_Data_Offset;
                    }
                }
                else
                {
                    // A failed or short read is not retried. The device is reset and
                    // re-identified, and a one-byte probe (command 2, index 0x64) decides whether
                    // the link counts as up again before the loop moves on to the next block.
                    USB_Conn_Status = 0;
                    Reset_USB(0x7bc7, 0x59d9);
                    Get_SN();
                    data_index = 0x64;
                    if (1 == Get_PT_Data(0x81, 1, 2, 1, ref data_index, ref V_data[0], 1, 20))
                    {
                        USB_Conn_Status = 1;
                    }
                }
            }


            // S_index is the number of raw samples merged into one record, found by integer
            // division. Example: a Sample_Rate of 1000 gives 10, and 3000 gives 3.
            S_index = 10000 / Data_Attributs.Sample_Rate;
            Log_Receive_length = new_data_length / S_index;
            // Example: 10003 samples with S_index 10 give 1000 records and 3 leftovers. Rx_length
            // is then 1000 * 10 * 4 = 40000 consumed bytes.
            RX_Data_Offset = new_data_length % S_index;
            Rx_length = Log_Receive_length * S_index * 4;
            for (int i = 0; i < Log_Receive_length; i++)
            {
                Current = 0.0;
                T_Voltage = 0;
                Voltage_t = 0;
                for (int j = 0; j < S_index; j++)
                {
                    // Sample k occupies bytes 4k to 4k+3, with bytes 0-1 the signed voltage and
                    // bytes 2-3 the encoded current. Current is averaged after Decode. Voltage is
                    // summed in an int so that adding many Int16 values cannot wrap.
                    Current += Decode((UInt16)(RX_data_buff[((i * S_index + j) << 2) + 2] * 256 + RX_data_buff[((i * S_index + j) << 2) + 3]));
                    Voltage_t += (Int16)(RX_data_buff[((i * S_index + j) << 2) + 0] * 256 + RX_data_buff[((i * S_index + j) << 2) + 1]);
                }
                Current /= S_index;
                // The cast truncates toward zero. Example: a sum of -15 over 10 samples gives -1.
                T_Voltage = (Int16)((double)Voltage_t / S_index);

                // Power is the averaged current times the averaged voltage, not a mean of
                // per-sample products. It is then divided by 1000 and scaled by the log voltage
                // coefficient.
                Power = Current * T_Voltage;
                Power /= 1000.0;
                Power *= PT_Config.Voltage_Coeff_log;
                // The record stores the unscaled voltage and the average current re-encoded by
                // Encode into the same word format that Decode reads.
                UInt16 WV_int16 = Encode(Current);
                WV_value[0 + 4 * i] = (byte)(T_Voltage >> 8);
                WV_value[1 + 4 * i] = (byte)(T_Voltage);

                WV_value[2 + 4 * i] = (byte)(WV_int16 >> 8);
                WV_value[3 + 4 * i] = (byte)(WV_int16);

                // Min and max start from whatever Current_Data already holds, so they span the
                // whole log and not just this call.
                if (Current_Data.Min_Data_log > Current) Current_Data.Min_Data_log = Current;
                if (Current_Data.Max_Data_log < Current) Current_Data.Max_Data_log = Current;
                // Cumulative mean over every record logged so far, where Log_Get_length counts
                // earlier calls' records and i counts this call's. Example: a mean of 3.0 over 2
                // records plus a new 6.0 gives (3*2 + 6) / 3 = 4.0.
                Current_Data.Ave_data_log = (Current_Data.Ave_data_log * (Log_Get_length + i) + Current) / (Log_Get_length + i + 1);

                // Voltage statistics use the coefficient-scaled value, while the record written
                // above keeps the unscaled one.
                Voltage = T_Voltage;
                Voltage *= PT_Config.Voltage_Coeff_log;
                if (Voltage_Data.Min_Data_log > Voltage) Voltage_Data.Min_Data_log = Voltage;
                if (Voltage_Data.Max_Data_log < Voltage) Voltage_Data.Max_Data_log = Voltage;
                Voltage_Data.Ave_data_log = (Voltage_Data.Ave_data_log * (Log_Get_length + i) + Voltage) / (Log_Get_length + i + 1);

                if (Power_Data.Min_Data_log > Power) Power_Data.Min_Data_log = Power;
                if (Power_Data.Max_Data_log < Power) Power_Data.Max_Data_log = Power;
                Power_Data.Ave_data_log = (Power_Data.Ave_data_log * (Log_Get_length + i) + Power) / (Log_Get_length + i + 1);

                // Recomputed for each record from the current running means, so the value after
                // the last record is the one that gets stored.
                Charge_Value_log = Current_Data.Ave_data_log * Measure_time_log;
                Energy_Value_log = Power_Data.Ave_data_log * Measure_time_log;
            }
            // Leftover samples are copied to the front so the next call's reads land after them.
            // Example: with Rx_length 40000 and 3 leftovers, bytes 40000-40011 move to bytes 0-11.
            if (RX_Data_Offset > 0)
            {
                for (int index = 0; index < RX_Data_Offset * 4; index++)
                {
                    RX_data_buff[index] = RX_data_buff[Rx_length + index];
                }
            }
            // Realtime values come from the last record. With no records they keep the initial
            // zeros set before the loop.
            Current_Data.Realtime_data_log = Current;
            Voltage_Data.Realtime_data_log = T_Voltage;
            Voltage_Data.Realtime_data_log *= PT_Config.Voltage_Coeff_log;
            Power_Data.Realtime_data_log = Power;
            // Only Log_Receive_length records of 4 bytes each are written. The rest of WV_value is
            // not used.
            PowerScope_RW.FileRW.Data_buffer_Write(Data_Attributs.File_full_name, WV_value, Log_Receive_length << 2, true);
            // This must come after the statistics loop, which used the old count as its weight.
            Log_Get_length += Log_Receive_length;
            // Header fields are 8-byte doubles in BitConverter's machine byte order. Current
            // max/min/mean sit at offsets 12/20/28, voltage at 36/44/52, power at 60/68/76, charge
            // at 84 and energy at 92.
            byte[] temp_byte = BitConverter.GetBytes(Current_Data.Max_Data_log);
            PowerScope_RW.FileRW.Data_Edit(Data_Attributs.File_full_name, 12, temp_byte, 8);
            temp_byte = BitConverter.GetBytes(Current_Data.Min_Data_log);
            PowerScope_RW.FileRW.Data_Edit(Data_Attributs.File_full_name, 20, temp_byte, 8);
            temp_byte = BitConverter.GetBytes(Current_Data.Ave_data_log);
            PowerScope_RW.FileRW.Data_Edit(Data_Attributs.File_full_name, 28, temp_byte, 8);

            temp_byte = BitConverter.GetBytes(Voltage_Data.Max_Data_log);
            PowerScope_RW.FileRW.Data_Edit(Data_Attributs.File_full_name, 36, temp_byte, 8);
            temp_byte = BitConverter.GetBytes(Voltage_Data.Min_Data_log);
            PowerScope_RW.FileRW.Data_Edit(Data_Attributs.File_full_name, 44, temp_byte, 8);
            temp_byte = BitConverter.GetBytes(Voltage_Data.Ave_data_log);
            PowerScope_RW.FileRW.Data_Edit(Data_Attributs.File_full_name, 52, temp_byte, 8);

            temp_byte = BitConverter.GetBytes(Power_Data.Max_Data_log);
            PowerScope_RW.FileRW.Data_Edit(Data_Attributs.File_full_name, 60, temp_byte, 8);
            temp_byte = BitConverter.GetBytes(Power_Data.Min_Data_log);
            PowerScope_RW.FileRW.Data_Edit(Data_Attributs.File_full_name, 68, temp_byte, 8);
            temp_byte = BitConverter.GetBytes(Power_Data.Ave_data_log);
            PowerScope_RW.FileRW.Data_Edit(Data_Attributs.File_full_name, 76, temp_byte, 8);

            temp_byte = BitConverter.GetBytes(Charge_Value_log);
            PowerScope_RW.FileRW.Data_Edit(Data_Attributs.File_full_name, 84, temp_byte, 8);

            temp_byte = BitConverter.GetBytes(Energy_Value_log);
            PowerScope_RW.FileRW.Data_Edit(Data_Attributs.File_full_name, 92, temp_byte, 8);
        }
        /// <summary>
        /// Reads 12 ASCII bytes with command 6: the first 8 characters are the serial and
        /// characters 8 to 11 form Version_str as two digits, a dot, one, a dot, one. It then reads
        /// one byte with command 7 that selects Voltage_Coeff. If any step throws, the returned
        /// serial falls back to the Language.weilianjie_str entry for the current language.
        /// </summary>
        string Get_SN()
        {
            byte[] temp_byte1 = new byte[12];
            byte data_index1 = 0;
            // The byte is only applied when the read returns exactly 1. A value of 0 or 255 gives
            // a factor of 1.0, 1 gives 2.0, and any other value leaves Voltage_Coeff unchanged.
            byte coe = 255;
            string sn = Language.weilianjie_str[PT_Config.Lang_Value];
            try
            {
                Get_PT_Data(0x81, 1, 6, 0, ref data_index1, ref temp_byte1[0], 12, 20);
                // Decoding 12 bytes as ASCII always yields 12 characters, so the fixed Substring
                // ranges below fit.
                string tempsn = System.Text.Encoding.ASCII.GetString(temp_byte1);
                sn = tempsn.Substring(0, 8);
                Version_str = tempsn.Substring(8, 2) + "."
                    + tempsn.Substring(10, 1) + "."
                    + tempsn.Substring(11, 1);

                data_index1 = 255;
                if (1 == Get_PT_Data(0x81, 1, 7, 0, ref data_index1, ref coe, 1, 10))
                {
                    if (coe == 0 || coe == 255)
                    {
                        PT_Config.Voltage_Coeff = 1.0;
                    }
                    else if (coe == 1)
                    {
                        PT_Config.Voltage_Coeff = 2.0;
                    }
                }
            }
            catch (Exception)
            {
                // On failure the version is cleared and the coefficient falls back to 1.0.
                sn = Language.weilianjie_str[PT_Config.Lang_Value];
                Version_str = "";

                PT_Config.Voltage_Coeff = 1.0;
            }
            // DIV_SN and PT_Config.My_SN are set on both the normal and the fallback path, and
            // My_SN takes the first 8 characters of sn.
            DIV_SN = sn;
            PT_Config.My_SN = DIV_SN.Substring(0, 8);
            return sn;
        }

        /// <summary>
        /// Each call draws one step. Display_Pack_index n maps to sample index 10000 - 1000n, so n
        /// = 10 starts at 0 and n = 1 reaches 9000, advancing 1000 samples (4000 bytes) per step.
        /// At 0 nothing is drawn.
        /// </summary>
        void Chart_refresh_loop()
        {
            if (Display_Pack_index > 0)
            {
                Data_to_Display(10000 - 1000 * Display_Pack_index);
                Display_Pack_index--;
            }
        }
        /// <summary>
        /// Builds 2000 chart points starting this_Data_index samples into the selected window,
        /// updates running statistics, looks for a trigger edge and redraws according to the
        /// trigger style. The *_chart buffers hold measured values. The *_DC arrays hold those
        /// values mapped by each trace's display K and B, and only the DC arrays are drawn.
        /// </summary>
        void Data_to_Display(int this_Data_index)
        {
            // While Test_status is -1, the snapshot, statistics and drawing are all skipped.
            if (Test_status == -1) return;
            // Display_Offset is the time weight of one chart point. It is used in the weighted
            // means and added to Real_Measure_time.
            int Display_Offset = 10;
            // Converts the sample index into a byte offset, 4 bytes per sample.
            int R_Data_Length = this_Data_index << 2;
            int display_offset = 0;
            int T_index = Trigger_Set.T_Offset;
            byte[] data_re_buff = new byte[RX_data_buff.Length];

            bool Data_Enough = false;
            double Max_Voltage = -99999;
            double Min_Voltage = 99999;
            double Ave_Voltage = 0.0;


            double Max_Current = -9.99;
            double Min_Current = 9.99;
            double Ave_Current = 0.0;


            double Max_Power = -999.9;
            double Min_Power = 999.9;
            double Ave_Power = 0.0;




            double Temp_Voltage = 0.0;
            double Temp_Current = 0.0;
            double Temp_Power = 0.0;
            double Temp_Data_sum = 0.0;
            double Temp_Current_sum = 0.0;
            double Temp_Power_sum = 0.0;

            Buffer.BlockCopy(RX_data_buff, 0, data_re_buff, 0, RX_data_buff.Length); //防止USB线程覆盖正在使用的数据

            double[] Current_DC = new double[2000];
            double[] Voltage_DC = new double[2000];
            double[] Power_DC = new double[2000];
            for (int i = 0; i < 2000; i++)
            {
                // Time scales 0 to 6 take one raw sample per point starting at byte 36000 plus the
                // offset, so 2000 points cover 8000 bytes. Data_Enough, which triggering requires,
                // is set once the offset passes 4000 bytes.
                if (combo_Time.SelectedIndex <= 6)
                {
                    Display_Offset = 10;
                    Current_data_buff_chart[i] = Decode((UInt16)(data_re_buff[36000 + R_Data_Length + (i << 2) + 2] * 256 + data_re_buff[36000 + R_Data_Length + (i << 2) + 3]));
                    Voltage_data_buff_chart[i] = (Int16)(data_re_buff[36000 + R_Data_Length + (i << 2) + 0] * 256 + data_re_buff[36000 + R_Data_Length + (i << 2) + 1]);
                    Voltage_data_buff_chart[i] *= PT_Config.Voltage_Coeff;
                    Power_data_buff_chart[i] = Current_data_buff_chart[i] * Voltage_data_buff_chart[i] / 1000.0;
                    if (R_Data_Length > 4000)
                        Data_Enough = true;
                }
                else if (combo_Time.SelectedIndex <= 7)
                {
                    // Scale 7 merges 2 samples per point from byte 28000. Current and voltage each
                    // keep the sample with the larger magnitude, chosen separately, while the
                    // power point ends as the product of the last sample in the group.
                    Display_Offset = 20;
                    Current_data_buff_chart[i] = Decode((UInt16)(data_re_buff[28000 + R_Data_Length + (i << 3) + 2] * 256 + data_re_buff[28000 + R_Data_Length + (i << 3) + 3]));
                    Voltage_data_buff_chart[i] = (Int16)(data_re_buff[28000 + R_Data_Length + (i << 3) + 0] * 256 + data_re_buff[28000 + R_Data_Length + (i << 3) + 1]);
                    Voltage_data_buff_chart[i] *= PT_Config.Voltage_Coeff;
                    Power_data_buff_chart[i] = Current_data_buff_chart[i] * Voltage_data_buff_chart[i] / 1000.0;
                    for (int j = 1; j < 2; j++)
                    {
                        Temp_Current = Decode((UInt16)(data_re_buff[28000 + R_Data_Length + (i << 3) + 2 + (j << 2)] * 256 + data_re_buff[28000 + R_Data_Length + (i << 3) + 3 + (j << 2)]));
                        Temp_Voltage = (Int16)(data_re_buff[28000 + R_Data_Length + (i << 3) + 0 + (j << 2)] * 256 + data_re_buff[28000 + R_Data_Length + (i << 3) + 1 + (j << 2)]);
                        Temp_Voltage *= PT_Config.Voltage_Coeff;
                        if (Math.Abs(Current_data_buff_chart[i]) < Math.Abs(Temp_Current))
                            Current_data_buff_chart[i] = Temp_Current;
                        if (Math.Abs(Voltage_data_buff_chart[i]) < Math.Abs(Temp_Voltage))
                            Voltage_data_buff_chart[i] = Temp_Voltage;
                        Power_data_buff_chart[i] = Temp_Current * Temp_Voltage / 1000.0;
                    }
                    if (R_Data_Length > 12000)
                        Data_Enough = true;
                }
                else if (combo_Time.SelectedIndex <= 8)
                {
                    // Scale 8 merges 4 samples per point from byte 12000 in the same way, and
                    // triggering needs the offset above 28000 bytes.
                    Display_Offset = 40;
                    Current_data_buff_chart[i] = Decode((UInt16)(data_re_buff[12000 + R_Data_Length + (i << 4) + 2] * 256 + data_re_buff[12000 + R_Data_Length + (i << 4) + 3]));
                    Voltage_data_buff_chart[i] = (Int16)(data_re_buff[12000 + R_Data_Length + (i << 4) + 0] * 256 + data_re_buff[12000 + R_Data_Length + (i << 4) + 1]);
                    Voltage_data_buff_chart[i] *= PT_Config.Voltage_Coeff;
                    Power_data_buff_chart[i] = Current_data_buff_chart[i] * Voltage_data_buff_chart[i] / 1000.0;
                    for (int j = 1; j < 4; j++)
                    {
                        Temp_Current = Decode((UInt16)(data_re_buff[12000 + R_Data_Length + (i << 4) + 2 + (j << 2)] * 256 + data_re_buff[12000 + R_Data_Length + (i << 4) + 3 + (j << 2)]));
                        Temp_Voltage = (Int16)(data_re_buff[12000 + R_Data_Length + (i << 4) + 0 + (j << 2)] * 256 + data_re_buff[12000 + R_Data_Length + (i << 4) + 1 + (j << 2)]);
                        Temp_Voltage *= PT_Config.Voltage_Coeff;
                        if (Math.Abs(Current_data_buff_chart[i]) < Math.Abs(Temp_Current))
                            Current_data_buff_chart[i] = Temp_Current;
                        if (Math.Abs(Voltage_data_buff_chart[i]) < Math.Abs(Temp_Voltage))
                            Voltage_data_buff_chart[i] = Temp_Voltage;
                        Power_data_buff_chart[i] = Temp_Current * Temp_Voltage / 1000.0;
                    }
                    if (R_Data_Length > 28000)
                        Data_Enough = true;
                }
                else
                {
                    // Higher scales merge 10 samples per point from the buffer start regardless of
                    // this_Data_index, so all 20000 samples fit in one frame. Data_Enough is never
                    // set in this branch, so no trigger is searched here.
                    Display_Offset = 100;
                    Current_data_buff_chart[i] = Decode((UInt16)(data_re_buff[i * 40 + 2] * 256 + data_re_buff[i * 40 + 3]));
                    Voltage_data_buff_chart[i] = (Int16)(data_re_buff[i * 40 + 0] * 256 + data_re_buff[i * 40 + 1]);
                    Voltage_data_buff_chart[i] *= PT_Config.Voltage_Coeff;
                    Power_data_buff_chart[i] = Current_data_buff_chart[i] * Voltage_data_buff_chart[i] / 1000.0;
                    for (int j = 1; j < 10; j++)
                    {
                        Temp_Current = Decode((UInt16)(data_re_buff[i * 40 + 2 + (j << 2)] * 256 + data_re_buff[i * 40 + 3 + (j << 2)]));
                        Temp_Voltage = (Int16)(data_re_buff[i * 40 + 0 + (j << 2)] * 256 + data_re_buff[i * 40 + 1 + (j << 2)]);
                        Temp_Voltage *= PT_Config.Voltage_Coeff;
                        if (Math.Abs(Current_data_buff_chart[i]) < Math.Abs(Temp_Current))
                            Current_data_buff_chart[i] = Temp_Current;
                        if (Math.Abs(Voltage_data_buff_chart[i]) < Math.Abs(Temp_Voltage))
                            Voltage_data_buff_chart[i] = Temp_Voltage;
                        Power_data_buff_chart[i] = Temp_Current * Temp_Voltage / 1000.0;
                    }
                }
                // After display scaling, current and power are clamped to ±1e6, but voltage is
                // not.
                Current_DC[i] = Current_data_buff_chart[i] * Current_Display.K + Current_Display.B;
                if (Current_DC[i] > 1000000)
                    Current_DC[i] = 1000000.0;
                if (Current_DC[i] < -1000000)
                    Current_DC[i] = -1000000.0;

                Voltage_DC[i] = Voltage_data_buff_chart[i] * Voltage_Display.K + Voltage_Display.B;

                Power_DC[i] = Power_data_buff_chart[i] * Power_Display.K + Power_Display.B;
                if (Power_DC[i] > 1000000)
                    Power_DC[i] = 1000000.0;
                if (Power_DC[i] < -1000000)
                    Power_DC[i] = -1000000.0;

                // Statistics use the peak-picked current and voltage, so in merged scales
                // Temp_Power can differ from Power_data_buff_chart[i].
                Temp_Power = Current_data_buff_chart[i] * Voltage_data_buff_chart[i] / 1000.0;
                // Decode clamps to ±10, so the strict ±10 bounds leave out saturated readings.
                // Zero points are skipped as well.
                if ((Current_data_buff_chart[i] > Current_Data.Max_Data) && (Current_data_buff_chart[i] < 10.0) && (Current_data_buff_chart[i] != 0.0))
                    Current_Data.Max_Data = Current_data_buff_chart[i];

                if ((Current_data_buff_chart[i] < Current_Data.Min_Data) && (Current_data_buff_chart[i] > -10.0) && (Current_data_buff_chart[i] != 0.0))
                    Current_Data.Min_Data = Current_data_buff_chart[i];

                if ((Voltage_data_buff_chart[i] > Voltage_Data.Max_Data) && (Voltage_data_buff_chart[i] != 0.0))
                    Voltage_Data.Max_Data = (int)Voltage_data_buff_chart[i];

                if ((Voltage_data_buff_chart[i] < Voltage_Data.Min_Data) && (Voltage_data_buff_chart[i] != 0.0))
                    Voltage_Data.Min_Data = (int)Voltage_data_buff_chart[i];

                // The range gate reads Current_Data.Realtime_data before it is updated below, so
                // it checks the previous point's current.
                if ((Temp_Power > Power_Data.Max_Data) && (Voltage_data_buff_chart[i] != 0.0) && (Current_data_buff_chart[i] != 0.0) && (Current_Data.Realtime_data > -10.0 && Current_Data.Realtime_data < 10.0))
                    Power_Data.Max_Data = Temp_Power;

                if ((Temp_Power < Power_Data.Min_Data) && (Voltage_data_buff_chart[i] != 0.0) && (Current_data_buff_chart[i] != 0.0) && (Current_Data.Realtime_data > -10.0 && Current_Data.Realtime_data < 10.0))
                    Power_Data.Min_Data = Temp_Power;

                Current_Data.Realtime_data = Current_data_buff_chart[i];
                Voltage_Data.Realtime_data = (int)Voltage_data_buff_chart[i];
                Power_Data.Realtime_data = (Current_Data.Realtime_data * Voltage_Data.Realtime_data) / 1000.0;

                // Time-weighted mean in which each point counts for Display_Offset units. Example:
                // a mean of 1.0 over 90 units and a new 2.0 weighted 10 gives (90 + 20) / 100 =
                // 1.1.
                if ((Current_Data.Realtime_data > -10.0) && (Current_Data.Realtime_data < 10.0))
                    Current_Data.Ave_data = (Current_Data.Ave_data * Real_Measure_time + Current_Data.Realtime_data * Display_Offset) / (Real_Measure_time + Display_Offset);
                if ((Voltage_Data.Realtime_data > -99999.0) && (Voltage_Data.Realtime_data < 99999.0))
                    Voltage_Data.Ave_data = (Voltage_Data.Ave_data * Real_Measure_time + Voltage_Data.Realtime_data * Display_Offset) / (Real_Measure_time + Display_Offset);
                if ((Current_Data.Realtime_data > -10.0) && (Current_Data.Realtime_data < 10.0) && (Voltage_Data.Realtime_data > -99999.0) && (Voltage_Data.Realtime_data < 99999.0))
                    Power_Data.Ave_data = (Power_Data.Ave_data * Real_Measure_time + Temp_Power * Display_Offset) / (Real_Measure_time + Display_Offset);

                // Real_Measure_time grows by the point's weight even when that point was excluded
                // from the means above.
                Real_Measure_time += Display_Offset;

                // These use Measure_time, which this method does not change, rather than
                // Real_Measure_time.
                Charge_Value = Current_Data.Ave_data * Measure_time;
                Energy_Value = Power_Data.Ave_data * Measure_time;


                // T_index is where the trigger should sit in the window. For scales 0, 1 and 2 the
                // distance from 1000 is divided by 10, 5 and 2.5. Example: T_Offset 500 gives 950,
                // 900 and 800.
                if (combo_Time.SelectedIndex == 0)
                    T_index = 1000 - (1000 - Trigger_Set.T_Offset) / 10;
                else if (combo_Time.SelectedIndex == 1)
                    T_index = 1000 - (1000 - Trigger_Set.T_Offset) / 5;
                else if (combo_Time.SelectedIndex == 2)
                    T_index = 1000 - ((1000 - Trigger_Set.T_Offset) << 1) / 5;
                else
                    T_index = Trigger_Set.T_Offset;

                // Only the first crossing inside (T_index, 1000 + T_index) counts, and only when
                // Data_Enough is set. The test reads points i-2 and i-1, which earlier iterations
                // of this pass already filled.
                if (Combo_Trigger_Style.SelectedIndex > 0 && i > T_index && i < (1000 + T_index) && display_offset == 0 && Data_Enough)
                {
                    if (Combo_Trigger_Sig.SelectedIndex == 1) //Current
                    {
                        // Index 1 is a falling edge: two non-rising points, the later one above
                        // the level, then the current point at or below it. Index 0 is the
                        // mirrored rising test.
                        if (Combo_Trigger_Updown.SelectedIndex == 1)
                        {
                            if (Current_data_buff_chart[i - 2] >= Current_data_buff_chart[i - 1] && Current_data_buff_chart[i - 1] > Trigger_Set.Cur_Amp && Trigger_Set.Cur_Amp >= Current_data_buff_chart[i])
                            {
                                display_offset = i;
                            }
                        }
                        else if (Combo_Trigger_Updown.SelectedIndex == 0)
                        {
                            if (Current_data_buff_chart[i - 2] <= Current_data_buff_chart[i - 1] && Current_data_buff_chart[i - 1] < Trigger_Set.Cur_Amp && Trigger_Set.Cur_Amp <= Current_data_buff_chart[i])
                            {
                                display_offset = i;
                            }
                        }
                    }
                    else if (Combo_Trigger_Sig.SelectedIndex == 0)///Voltage
                    {
                        // Same edge tests applied to voltage against Vol_Amp.
                        if (Combo_Trigger_Updown.SelectedIndex == 1)
                        {
                            if (Voltage_data_buff_chart[i - 2] >= Voltage_data_buff_chart[i - 1] && Voltage_data_buff_chart[i - 1] > Trigger_Set.Vol_Amp && Trigger_Set.Vol_Amp >= Voltage_data_buff_chart[i])
                            {
                                display_offset = i;
                            }
                        }
                        else if (Combo_Trigger_Updown.SelectedIndex == 0)
                        {
                            if (Voltage_data_buff_chart[i - 2] <= Voltage_data_buff_chart[i - 1] && Voltage_data_buff_chart[i - 1] < Trigger_Set.Vol_Amp && Trigger_Set.Vol_Amp <= Voltage_data_buff_chart[i])
                            {
                                display_offset = i;
                            }
                        }
                    }
                    else if (Combo_Trigger_Sig.SelectedIndex == 2)///Power
                    {
                        // Same edge tests applied to power against Pwr_Amp, using the per-point
                        // power values built above.
                        if (Combo_Trigger_Updown.SelectedIndex == 1)
                        {
                            if (Power_data_buff_chart[i - 2] >= Power_data_buff_chart[i - 1] && Power_data_buff_chart[i - 1] > Trigger_Set.Pwr_Amp && Trigger_Set.Pwr_Amp >= Power_data_buff_chart[i])
                            {
                                display_offset = i;
                            }
                        }
                        else if (Combo_Trigger_Updown.SelectedIndex == 0)
                        {
                            if (Power_data_buff_chart[i - 2] <= Power_data_buff_chart[i - 1] && Power_data_buff_chart[i - 1] < Trigger_Set.Pwr_Amp && Trigger_Set.Pwr_Amp <= Power_data_buff_chart[i])
                            {
                                display_offset = i;
                            }
                        }
                    }
                }
            }
            // ShiftArray gets the distance between the found crossing and T_index. All six arrays
            // get the same shift so the drawn traces and the window statistics stay aligned.
            if (display_offset > 0)
            {
                int T_Offset = display_offset - T_index;
                ShiftArray(Current_DC, T_Offset);
                ShiftArray(Voltage_DC, T_Offset);
                ShiftArray(Power_DC, T_Offset);
                ShiftArray(Current_data_buff_chart, T_Offset);
                ShiftArray(Voltage_data_buff_chart, T_Offset);
                ShiftArray(Power_data_buff_chart, T_Offset);
                // Style 2 is single and style 1 is auto, and the flag set here decides the drawing
                // below.
                if (Combo_Trigger_Style.SelectedIndex == 2)
                {
                    Trigger_single_flg = true;
                }
                else if (Combo_Trigger_Style.SelectedIndex == 1)
                {
                    Trigger_auto_flg = true;
                }
            }
            // Auto style redraws only on frames where a trigger was found and clears the flag
            // afterwards. Frames without a trigger leave the previous trace on screen.
            if (Combo_Trigger_Style.SelectedIndex == 1)
            {
                if (Trigger_auto_flg == true)
                {
                    Trigger_auto_flg = false;
                    Main_Chart.Series[0].Points.Clear();
                    Main_Chart.Series[1].Points.Clear();
                    Main_Chart.Series[2].Points.Clear();
                    if (Check_Voltage.Checked)
                        Main_Chart.Series[0].Points.DataBindY(Voltage_DC);
                    if (Check_Current.Checked)
                        Main_Chart.Series[1].Points.DataBindY(Current_DC);
                    if (Check_Power.Checked)
                        Main_Chart.Series[2].Points.DataBindY(Power_DC);
                    if (Stats_Display)
                    {
                        // Window statistics cover the visible X range [Minimum, Maximum) of the
                        // chart buffers, not the scaled DC arrays. The means divide by the width
                        // of that range.
                        for (int i = (int)Main_Chart.ChartAreas[0].AxisX.Minimum; i < (int)Main_Chart.ChartAreas[0].AxisX.Maximum; i++)
                        {
                            if (Voltage_data_buff_chart[i] > Max_Voltage)
                                Max_Voltage = Voltage_data_buff_chart[i];

                            if (Voltage_data_buff_chart[i] < Min_Voltage)
                                Min_Voltage = Voltage_data_buff_chart[i];

                            if (Current_data_buff_chart[i] > Max_Current)
                                Max_Current = Current_data_buff_chart[i];

                            if (Current_data_buff_chart[i] < Min_Current)
                                Min_Current = Current_data_buff_chart[i];

                            Temp_Power = Current_data_buff_chart[i] * Voltage_data_buff_chart[i] / 1000.0;
                            if (Temp_Power > Max_Power)
                                Max_Power = Temp_Power;

                            if (Temp_Power < Min_Power)
                                Min_Power = Temp_Power;

                            Temp_Data_sum += Voltage_data_buff_chart[i];
                            Temp_Current_sum += Current_data_buff_chart[i];
                            Temp_Power_sum += Temp_Power;
                        }

                        Ave_Voltage = (Temp_Data_sum / (Main_Chart.ChartAreas[0].AxisX.Maximum - Main_Chart.ChartAreas[0].AxisX.Minimum));
                        Ave_Current = (Temp_Current_sum / (Main_Chart.ChartAreas[0].AxisX.Maximum - Main_Chart.ChartAreas[0].AxisX.Minimum));
                        Ave_Power = (Temp_Power_sum / (Main_Chart.ChartAreas[0].AxisX.Maximum - Main_Chart.ChartAreas[0].AxisX.Minimum));
                        label_window.Text = "Window Data\nVoltage:  Max  " + Voltage_String(Max_Voltage) + "    Min  " +
                                            Voltage_String(Min_Voltage) + "    Average  " + Voltage_String(Ave_Voltage) +
                                            "\nCurrent:   Max  " + Current_String(Max_Current) + "    Min  " +
                                            Current_String(Min_Current) + "    Average  " + Current_String(Ave_Current) +
                                            "\nPower:    Max  " + Power_String(Max_Power) + "    Min  " +
                                            Power_String(Min_Power) + "    Average  " + Power_String(Ave_Power);
                    }
                }
            }
            else
            {
                // With no trigger style, or single style, every frame is redrawn.
                Main_Chart.Series[0].Points.Clear();
                Main_Chart.Series[1].Points.Clear();
                Main_Chart.Series[2].Points.Clear();
                if (Check_Voltage.Checked)
                    Main_Chart.Series[0].Points.DataBindY(Voltage_DC);
                if (Check_Current.Checked)
                    Main_Chart.Series[1].Points.DataBindY(Current_DC);
                if (Check_Power.Checked)
                    Main_Chart.Series[2].Points.DataBindY(Power_DC);

                if (Stats_Display)
                {
                    for (int i = (int)Main_Chart.ChartAreas[0].AxisX.Minimum; i < (int)Main_Chart.ChartAreas[0].AxisX.Maximum; i++)
                    {
                        if (Voltage_data_buff_chart[i] > Max_Voltage)
                            Max_Voltage = Voltage_data_buff_chart[i];

                        if (Voltage_data_buff_chart[i] < Min_Voltage)
                            Min_Voltage = Voltage_data_buff_chart[i];

                        if (Current_data_buff_chart[i] > Max_Current)
                            Max_Current = Current_data_buff_chart[i];

                        if (Current_data_buff_chart[i] < Min_Current)
                            Min_Current = Current_data_buff_chart[i];

                        Temp_Power = Current_data_buff_chart[i] * Voltage_data_buff_chart[i] / 1000.0;
                        if (Temp_Power > Max_Power)
                            Max_Power = Temp_Power;

                        if (Temp_Power < Min_Power)
                            Min_Power = Temp_Power;

                        Temp_Data_sum += Voltage_data_buff_chart[i];
                        Temp_Current_sum += Current_data_buff_chart[i];
                        Temp_Power_sum += Temp_Power;
                    }

                    Ave_Voltage = (Temp_Data_sum / (Main_Chart.ChartAreas[0].AxisX.Maximum - Main_Chart.ChartAreas[0].AxisX.Minimum));
                    Ave_Current = (Temp_Current_sum / (Main_Chart.ChartAreas[0].AxisX.Maximum - Main_Chart.ChartAreas[0].AxisX.Minimum));
                    Ave_Power = (Temp_Power_sum / (Main_Chart.ChartAreas[0].AxisX.Maximum - Main_Chart.ChartAreas[0].AxisX.Minimum));
                    label_window.Text = "Window Data\nVoltage:  Max  " + Voltage_String(Max_Voltage) + "    Min  " +
                                        Voltage_String(Min_Voltage) + "    Average  " + Voltage_String(Ave_Voltage) +
                                        "\nCurrent:   Max  " + Current_String(Max_Current) + "    Min  " +
                                        Current_String(Min_Current) + "    Average  " + Current_String(Ave_Current) +
                                        "\nPower:    Max  " + Power_String(Max_Power) + "    Min  " +
                                        Power_String(Min_Power) + "    Average  " + Power_String(Ave_Power);
                }
                // In single style, acquisition stops right after the triggered frame is drawn, so
                // that frame stays on screen.
                if (Trigger_single_flg == true)
                {
                    Trigger_single_flg = false;
                    Menu_Stop_Click(null, null);
                }

            }
        }
        /// <summary>
        /// Runs Chart_refresh_loop on the UI thread through Invoke, which blocks the calling thread
        /// until the refresh finishes. When called on the UI thread itself, nothing runs.
        /// </summary>
        void ChartUpdate()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((Chart_Update)(() => { Chart_refresh_loop(); }));

            }
        }
        /// <summary>
        /// Same pattern for Ref_Chart_Log: it only runs when called from another thread, and the
        /// caller waits for it to finish.
        /// </summary>
        void ChartUpdate_log()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((Chart_Update_log)(() => { Ref_Chart_Log(); }));

            }
        }
        /// <summary>
        /// Ending the process here also stops any acquisition threads still running.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Expands a 16-bit current word. The top 4 bits are a decimal exponent R, capped at 12,
        /// and the low 12 bits hold hundredths offset by 10, giving (low/100 - 10) / 10^R clamped
        /// to ±10. Example: 0x2BB8 has R = 2 and low 3000, so (30.0 - 10) / 100 = 0.2.
        /// </summary>
        double Decode(ushort value)
        {
            int R = (value >> 12);
            if (R > 12)
                R = 12;
            double L = (value & 0xfff) / 100.0;
            // The all-zero word is reported as 0.0 instead of the -10.0 the formula would give.
            if (R == 0 && L == 0)
                return 0.0;
            L = L - 10.0;

            switch (R)
            {
                case 1: L = L / 10.0; break;
                case 2: L = L / 100.0; break;
                case 3: L = L / 1000.0; break;
                case 4: L = L / 10000.0; break;
                case 5: L = L / 100000.0; break;
                case 6: L = L / 1000000.0; break;
                case 7: L = L / 10000000.0; break;
                case 8: L = L / 100000000.0; break;
                case 9: L = L / 1000000000.0; break;
                case 10: L = L / 10000000000.0; break;
                case 11: L = L / 100000000000.0; break;
                case 12: L = L / 1000000000000.0; break;
                case 13: L = L / 10000000000000.0; break;
                case 14: L = L / 100000000000000.0; break;
                case 15: L = L / 1000000000000000.0; break;
            }
            if (L < -10.0)
                L = -10.0;
            if (L > 10.0)
                L = 10.0;
            return L;
        }
    }
}
