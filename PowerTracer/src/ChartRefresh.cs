namespace PowerTracer
{
    /// <summary>
    /// Runs on a worker thread and hands the redraw back to the form through UpdateUIDelegate.
    /// </summary>
    public class ChartRefresh
    {
        public delegate void UpdateUI();

        public UpdateUI UpdateUIDelegate;

        public void Data_Fill()
        {
            if (UpdateUIDelegate != null)
            {
                UpdateUIDelegate();
            }
        }
    }
}
