using System;

namespace PowerTracer
{
    /// <summary>
    /// Settings that Save_set_file writes and Open_set_file reads back, one line each.
    /// </summary>
    public struct SET_PARA
    {
        public int Time_Div_Para;
        public int Time_Div_Para_log;
        public int Current_Div_Para;
        public int Current_Div_Para_log;
        public int Current_Or_Para;
        public int Current_Or_Para_log;
        public int Voltage_Div_Para;
        public int Voltage_Div_Para_log;
        public int Voltage_Or_Para;
        public int Voltage_Or_Para_log;
        public int Power_Div_Para;
        public int Power_Div_Para_log;
        public int Power_Or_Para;
        public int Power_Or_Para_log;
        public int Trigger_Style_Para;
        public int Trigger_Updown_Para;
        public int Trigger_Sig_Para;
        public int Zero_Para;
        public int Zero_Para_log;
        public double Trigger_I_Amp;
        public double Trigger_V_Amp;
        public double Trigger_P_Amp;
        public int Trigger_Time_Para;
        public int Unit_CAh_Para;
        public int Unit_JWh_Para;
        public int Sample_index;
        public string file_path;
        public int Mode;
    }

    /// <summary>
    /// Display transform of the live chart: a value is plotted as value * K + B.
    /// </summary>
    public struct CUR_DIS
    {
        public double K;
        public double B;
    }

    public struct VOL_DIS
    {
        public double K;
        public double B;
    }

    public struct PWR_DIS
    {
        public double K;
        public double B;
    }

    /// <summary>
    /// Display scale of the logger chart: a value is plotted as value * K.
    /// </summary>
    public struct CUR_DIS_LOG
    {
        public double K;
    }

    public struct VOL_DIS_LOG
    {
        public double K;
    }

    public struct PWR_DIS_LOG
    {
        public double K;
    }

    /// <summary>
    /// Trigger levels per source and the trigger position on the X axis.
    /// </summary>
    public struct TRI_SET
    {
        public double Cur_Amp;
        public double Vol_Amp;
        public double Pwr_Amp;
        public int T_Offset;
    }

    /// <summary>
    /// Statistics of a measured quantity, for the live run and for the logger.
    /// </summary>
    public struct CUR_MEA_DATA
    {
        public double Realtime_data;
        public double Max_Data;
        public double Min_Data;
        public double Ave_data;
        public double Realtime_data_log;
        public double Max_Data_log;
        public double Min_Data_log;
        public double Ave_data_log;
    }

    public struct VOL_MEA_DATA
    {
        public double Realtime_data;
        public double Max_Data;
        public double Min_Data;
        public double Ave_data;
        public double Realtime_data_log;
        public double Max_Data_log;
        public double Min_Data_log;
        public double Ave_data_log;
    }

    public struct PWR_MEA_DATA
    {
        public double Realtime_data;
        public double Max_Data;
        public double Min_Data;
        public double Ave_data;
        public double Realtime_data_log;
        public double Max_Data_log;
        public double Min_Data_log;
        public double Ave_data_log;
    }

    /// <summary>
    /// The logger's data file: folder, full name, sample rate and number of records.
    /// </summary>
    public struct DATA_ATTRIBUTS
    {
        public string Data_Path;
        public string File_full_name;
        public int Sample_Rate;
        public long Data_Length;
    }

    /// <summary>
    /// The logger chart's time per division (ms) and the slider position (1 at the start, 0 at
    /// the end of the file).
    /// </summary>
    public struct DISPLAY_CHART_ATTRIBUTS
    {
        public int Div;
        public double Data_offset;
    }

    /// <summary>
    /// Width (1..3) and ARGB colour of one curve.
    /// </summary>
    public struct CURVE_PARA
    {
        public UInt16 Width;
        public int Color;
    }

    public delegate void Chart_Update();

    public delegate void Chart_Update_log();
}
