using System.Windows.Forms;

namespace PowerTracer
{
    /// <summary>
    /// Opened by Menu_FA, which the constructor hides.
    /// </summary>
    public class FAForm : Form
    {
    }
}
