// Stands in for the DevExpress controls: the grid and the tab page control, as plain System.Web controls.
namespace DevExpress.Web.ASPxGridView
{
    public class ASPxGridView : System.Web.UI.WebControls.GridView
    {
    }
}

namespace DevExpress.Web.ASPxTabControl
{
    public class ASPxPageControl : System.Web.UI.WebControls.Panel
    {
    }
}
