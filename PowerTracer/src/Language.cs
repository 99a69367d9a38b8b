/*
 * Each text is a two-entry array read as Language.x[PT_Config.Lang_Value], so Lang_Value must be 0
 * or 1. Adding a language means adding an entry to every array. AboutForm, Battery, CalForm and
 * CurveForm look up their titles only once, in InitializeComponent, so a language change shows in
 * those dialogs only when they are next created.
 */
namespace PowerTracer
{
    /// <summary>
    /// Interface texts, index 0 English and 1 Simplified Chinese (PT_Config.Lang_Value).
    /// </summary>
    public static class Language
    {
        // weilianjie_str is cut to its first 8 characters by Get_SN, so each entry holds at
        // least 8.
        public static string[] weilianjie_str = { "Unconnected", "未连接 (USB)" };
        public static string[] yilianjie_str = { "Connected", "已连接" };
        public static string[] weishibie_str = { "Unrecognized", "未识别" };
        public static string[] souxun_str = { "Searching...", "搜寻中..." };
        public static string[] lianjiezhongduan_str = { "Connection lost", "连接中断" };
        public static string[] yizanting_str = { "Stopped", "已暂停" };

        /// <summary>
        /// Config texts. Menu_SaveSetting_Click uses daochupeizhi_str as the title of its save
        /// dialog and, after saving, shows peizhichenggong_str in TIP1.
        /// </summary>
        public static string[] baocunpeizhi_str = { "Save Config", "保存配置" };
        public static string[] jiazaipeizhi_str = { "Load Config", "加载配置" };
        public static string[] daochupeizhi_str = { "Export Config", "导出配置" };
        public static string[] daorupeizhi_str = { "Import Config", "导入配置" };
        public static string[] peizhichenggong_str = { "Config saved", "配置保存成功" };
        public static string[] peizhishibai_str = { "Saving the config failed", "配置保存失败" };
        public static string[] peizhidaoruchenggong_str = { "Config loaded", "配置导入成功" };
        public static string[] peizhidaorushibai_str = { "Loading the config failed, defaults restored", "配置导入失败,已恢复默认" };

        /// <summary>
        /// Mode names and data-file texts. The English wenjianshibieshibai_str names the PSF
        /// format, whose 160-byte header and 4-byte records Ref_Chart_Log reads.
        /// </summary>
        public static string[] fenxi_str = { "Analyzer", "分析模式" };
        public static string[] jilu_str = { "Logger", "记录模式" };
        public static string[] dakai_str = { "Open File", "打开文件" };
        public static string[] dakaiwenjian_str = { "Open Data File", "打开数据文件" };
        public static string[] dakaichenggong_str = { "File opened", "文件打开成功" };
        public static string[] wenjianshibieshibai_str = { "Not a PSF data file", "文件识别失败" };
        public static string[] baocunshuju_str = { "Export Data", "导出数据" };
        public static string[] shujuchenggong_str = { "Data exported", "数据导出成功" };
        public static string[] shujushibai_str = { "Exporting the data failed", "数据导出失败" };
        public static string[] daoshutishi = { "Exporting data, please wait", "正在导出数据,请稍候" };
        public static string[] baocunquxian_str = { "Save Image", "保存图片" };
        public static string[] tupianchenggong_str = { "Image saved", "图片保存成功" };

        public static string[] shujuhuancun_str = { "Data Storage", "数据缓存" };
        public static string[] caiyanglv_str = { "Sample rate:", "采 样 率:" };
        public static string[] cipan_str = { "Disk space:", "硬盘空间:" };
        public static string[] dizhi_str = { "Data path:", "缓存地址:" };

        /// <summary>
        /// Menu words. Among them, guanyu_str, dianchishoumingjisuan, zijiaozhun_str and
        /// quxianxianshi_str are the window titles of AboutForm, Battery, CalForm and CurveForm.
        /// </summary>
        public static string[] kaishi_str = { "Start", "开始" };
        public static string[] tingzhi_str = { "Stop", "停止" };
        public static string[] xuanxiang_str = { "Option", "选项" };
        public static string[] quxianxianshi_str = { "Curve Settings", "曲线显示" };
        public static string[] zijiaozhun_str = { "Calibration", "自校准" };
        public static string[] youbiao_str = { "Cursor", "游标" };
        public static string[] tongji_str = { "Stats", "统计" };
        public static string[] yuyan_str = { "Language", "语言" };
        public static string[] bangzhu_str = { "Help", "帮助" };
        public static string[] guanyu_str = { "About", "关于" };
        public static string[] gongju = { "Tools", "工具" };
        public static string[] dianchishoumingjisuan = { "Battery Life Calculator", "电池寿命计算" };

        /// <summary>
        /// Per-division captions for time, current, voltage and power.
        /// </summary>
        public static string[] quxianshezhi_str = { "Curve", "曲线设置" };
        public static string[] shijianfenge_str = { "Time(Div)", "时间(格)" };
        public static string[] dianliufenge_str = { "Current(Div)", "电流(格)" };
        public static string[] dianyafenge_str = { "Voltage(Div)", "电压(格)" };
        public static string[] gonglvdiv_str = { "Power(Div)", "功率(格)" };

        public static string[] chufa_str = { "Trigger", "触发" };
        public static string[] leixing_str = { "Type:", "类型:" };
        public static string[] fangshi_str = { "Method:", "方式:" };
        public static string[] xinhao_str = { "Signal:", "信号:" };
        public static string[] guanbi_str = { "Off", "关闭" };
        public static string[] zidong_str = { "Auto", "自动" };
        public static string[] danci_str = { "Single", "单次" };
        public static string[] shangshengyan_str = { "Rising", "上升沿" };
        public static string[] xiajiangyan_str = { "Falling", "下降沿" };

        public static string[] jieguo_str = { "Results", "测量结果" };
        public static string[] dianliu_str = { "Current", "电流" };
        public static string[] dianya_str = { "Voltage", "电压" };
        public static string[] gonglv_str = { "Power", "功率" };
        public static string[] dianhe_str = { "Charge", "电荷" };
        public static string[] nengliang_str = { "Energy", "能量" };
        public static string[] zuida_str = { "Max:", "最大:" };
        public static string[] zuixiao_str = { "Min:", "最小:" };
        public static string[] pingjun_str = { "Ave:", "平均:" };
        public static string[] danwei_str = { "Unit:", "单位:" };
        public static string[] shijian_str = { "Time:", "时间:" };
    }
}
