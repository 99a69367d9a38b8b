using System;

namespace PowerTracer
{
    /// <summary>
    /// Settings shared by the main window and its dialogs.
    /// </summary>
    public static class PT_Config
    {
        /// <summary>
        /// 0 English, 1 Simplified Chinese: the index into the Language tables.
        /// </summary>
        public static UInt16 Lang_Value;

        public static CURVE_PARA Cur_Curve_Para;
        public static CURVE_PARA Vol_Curve_Para;
        public static CURVE_PARA Pwr_Curve_Para;

        /// <summary>
        /// The logger chart is redrawn every refresh_rate ticks of LOG_TIM (1..5).
        /// </summary>
        public static int refresh_rate;

        /// <summary>
        /// Data_TIM intervals in ms for each sample rate of the analyzer. One 10000-sample frame
        /// at 10 kSa/s takes 1000 ms. The MainForm constructor recomputes the others from the
        /// refresh rate, but applies the settings first, so they start at its values for the
        /// default rate 3 (a timer interval of 0 throws).
        /// </summary>
        public static ushort Get_Cycle_Analizer_10k = 1000;
        public static ushort Get_Cycle_Analizer_25k = 800;
        public static ushort Get_Cycle_Analizer_50k = 700;
        public static ushort Get_Cycle_Analizer_100k = 600;

        /// <summary>
        /// Voltage range coefficient of the meter, and the one stored in an opened log file.
        /// </summary>
        public static double Voltage_Coeff = 1.0;
        public static double Voltage_Coeff_log = 1.0;

        public static string My_SN = "";

        /// <summary>
        /// Average current in A, kept for the battery life tool.
        /// </summary>
        public static double Current_Trans;

        /// <summary>
        /// True while the calibration dialog is open.
        /// </summary>
        public static bool Cal_ON;
    }
}
