// Stand-in for the chart control (System.Windows.Forms.DataVisualization.Charting).
// Mono's own assembly of that name throws NotImplementedException as soon as a ChartArea or a
// Series is added, so the main window could never open, and no package serves the control for
// net48. This library holds only the types and members that PowerTracer uses: properties keep
// what is set, and the chart paints its BackColor and each series that has points as a polyline
// (point index on X over its area's AxisX range, value on Y over AxisY or AxisY2). Nothing else
// (grids, tick marks, strip lines, cursors) is drawn.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart : Control, ISupportInitialize
    {
        public Chart()
        {
            DoubleBuffered = true;
            ChartAreas = new List<ChartArea>();
            Series = new SeriesCollection(this);
            BorderSkin = new BorderSkin();
        }

        public List<ChartArea> ChartAreas { get; private set; }

        public SeriesCollection Series { get; private set; }

        public BorderSkin BorderSkin { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>
        /// Unlike the library control, which draws axes, grids, labels and every chart type, this
        /// paints only a polyline for each series that has at least two points inside its X range.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (Series series in Series)
            {
                ChartArea area = ChartAreas.Find(a => a.Name == series.ChartArea);
                if (area == null && ChartAreas.Count > 0)
                    area = ChartAreas[0];
                if (area == null || series.Points.Count < 2)
                    continue;
                Axis axis_y = series.YAxisType == AxisType.Secondary ? area.AxisY2 : area.AxisY;
                double span_x = area.AxisX.Maximum - area.AxisX.Minimum;
                double span_y = axis_y.Maximum - axis_y.Minimum;
                if (span_x <= 0 || span_y <= 0)
                    continue;
                int first = Math.Max(0, (int)Math.Ceiling(area.AxisX.Minimum));
                int last = Math.Min(series.Points.Count - 1, (int)Math.Floor(area.AxisX.Maximum));
                if (last - first < 1)
                    continue;
                PointF[] line = new PointF[last - first + 1];
                for (int i = first; i <= last; i++)
                {
                    double y = (axis_y.Maximum - series.Points[i].YValues[0]) / span_y * Height;
                    // Values far off the plot are held just outside it, which GDI+ draws safely.
                    y = Math.Max(-Height, Math.Min(2.0 * Height, y));
                    line[i - first] = new PointF((float)((i - area.AxisX.Minimum) / span_x * Width), (float)y);
                }
                using (Pen pen = new Pen(series.Color, series.BorderWidth))
                {
                    e.Graphics.DrawLines(pen, line);
                }
            }
        }
    }

    public class SeriesCollection : Collection<Series>
    {
        private readonly Chart chart;

        internal SeriesCollection(Chart chart)
        {
            this.chart = chart;
        }

        protected override void InsertItem(int index, Series item)
        {
            item.Points.Chart = chart;
            base.InsertItem(index, item);
        }
    }

    public class ChartArea
    {
        public ChartArea()
        {
            AxisX = new Axis();
            AxisY = new Axis();
            AxisX2 = new Axis();
            AxisY2 = new Axis();
            CursorX = new Cursor();
            CursorY = new Cursor();
            Position = new ElementPosition();
            InnerPlotPosition = new ElementPosition();
        }

        public string Name { get; set; }
        public Color BackColor { get; set; }
        public Color BorderColor { get; set; }
        public Axis AxisX { get; private set; }
        public Axis AxisY { get; private set; }
        public Axis AxisX2 { get; private set; }
        public Axis AxisY2 { get; private set; }
        public Cursor CursorX { get; private set; }
        public Cursor CursorY { get; private set; }
        public ElementPosition Position { get; private set; }
        public ElementPosition InnerPlotPosition { get; private set; }
    }

    public class Axis
    {
        public Axis()
        {
            LabelStyle = new LabelStyle();
            MajorGrid = new Grid();
            MajorTickMark = new TickMark();
            MinorTickMark = new TickMark();
            ScaleBreakStyle = new AxisScaleBreakStyle();
            StripLines = new List<StripLine>();
        }

        public AxisEnabled Enabled { get; set; }
        /// <summary>
        /// Minimum and Maximum start at 0 here, while the library starts them at NaN and scales the
        /// axis to the data, so in this stub an axis left unset has a zero span and nothing on it
        /// is drawn.
        /// </summary>
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double Interval { get; set; }
        public double IntervalOffset { get; set; }
        public LabelStyle LabelStyle { get; private set; }
        public Grid MajorGrid { get; private set; }
        public TickMark MajorTickMark { get; private set; }
        public TickMark MinorTickMark { get; private set; }
        public AxisScaleBreakStyle ScaleBreakStyle { get; private set; }
        public List<StripLine> StripLines { get; private set; }
    }

    public class Grid
    {
        public bool Enabled { get; set; }
        public Color LineColor { get; set; }
        public ChartDashStyle LineDashStyle { get; set; }
        public double IntervalOffset { get; set; }
    }

    public class TickMark : Grid
    {
        public float Size { get; set; }
        public TickMarkStyle TickMarkStyle { get; set; }
    }

    public class LabelStyle
    {
        public bool Enabled { get; set; }
    }

    public class AxisScaleBreakStyle
    {
        public int CollapsibleSpaceThreshold { get; set; }
    }

    public class StripLine
    {
        public double IntervalOffset { get; set; }
        public string Text { get; set; }
        public Font Font { get; set; }
        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }
        public Color BorderColor { get; set; }
        public ChartDashStyle BorderDashStyle { get; set; }
        public StringAlignment TextAlignment { get; set; }
        public StringAlignment TextLineAlignment { get; set; }
        public TextOrientation TextOrientation { get; set; }
    }

    public class Cursor
    {
        public Color LineColor { get; set; }
        public Color SelectionColor { get; set; }

        /// <summary>
        /// The body is empty: the library moves the cursor line to the point, but this stub draws
        /// no cursor.
        /// </summary>
        public void SetCursorPixelPosition(PointF point, bool roundToBoundary)
        {
        }
    }

    public class ElementPosition
    {
        public bool Auto { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }

    public class BorderSkin
    {
        public Color BackColor { get; set; }
        public Color BorderColor { get; set; }
    }

    public class Series
    {
        private Color color;
        private int border_width = 1;

        public Series()
        {
            Points = new DataPointCollection();
        }

        public string Name { get; set; }
        public string ChartArea { get; set; }
        public SeriesChartType ChartType { get; set; }
        public AxisType YAxisType { get; set; }
        public ChartValueType YValueType { get; set; }
        public Color BorderColor { get; set; }
        public DataPointCollection Points { get; private set; }

        /// <summary>
        /// A series given no Color is drawn with Color.Empty and stays invisible, while the library
        /// picks a colour from its palette.
        /// </summary>
        public Color Color
        {
            get { return color; }
            set { color = value; Points.Redraw(); }
        }

        public int BorderWidth
        {
            get { return border_width; }
            set { border_width = value; Points.Redraw(); }
        }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        internal Chart Chart;

        /// <summary>
        /// One point per value, the value as Y.
        /// </summary>
        public void DataBindY(double[] yValue)
        {
            Items.Clear();
            foreach (double y in yValue)
            {
                Items.Add(new DataPoint(y));
            }
            Redraw();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Redraw();
        }

        /// <summary>
        /// Only DataBindY, Clear and changes to Color or BorderWidth repaint here, while the
        /// library also repaints when points are added or axes change.
        /// </summary>
        internal void Redraw()
        {
            if (Chart != null)
                Chart.Invalidate();
        }
    }

    public class DataPoint
    {
        public DataPoint(double y)
        {
            YValues = new double[] { y };
        }

        public double[] YValues { get; private set; }
    }

    public enum AxisEnabled
    {
        Auto,
        True
    }

    public enum AxisType
    {
        Primary,
        Secondary
    }

    public enum ChartDashStyle
    {
        NotSet,
        Dash,
        Dot
    }

    public enum ChartValueType
    {
        Auto,
        Double
    }

    public enum SeriesChartType
    {
        FastLine
    }

    public enum TextOrientation
    {
        Auto,
        Horizontal
    }

    public enum TickMarkStyle
    {
        None,
        InsideArea
    }
}
