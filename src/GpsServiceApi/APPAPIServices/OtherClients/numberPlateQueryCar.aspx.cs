/*
 * On load, copies the "vehicle" and "mds" request values into protected fields that the page
 * markup can read.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Raldatro.Application.Web.dealer.OtherClients
{
    public partial class numberPlateQueryCar : System.Web.UI.Page
    {
        protected string vehicle;
        protected string mds;

        protected void Page_Load(object sender, EventArgs e)
        {
            vehicle = Request["vehicle"];
            mds = Request["mds"];
        }
    }
}
