using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace APPAPIServices
{
    public partial class notity_url
    {
    }
}
