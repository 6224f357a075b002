/*
 * Runs once when the web application starts: it first loads configuration through XMLAPI.init and
 * then calls RegisterEvents.Register. The other application and session handlers are empty and do
 * nothing.
 */
using Raldatro.GpsBasicsBll.Events;
using System;
using Raldatro.XMLSystem;
namespace Raldatro.APPAPIServices
{
    public class Global : System.Web.HttpApplication
    {

        private void Application_Start(object sender, EventArgs e)
        {
            XMLAPI.init();//初始化配置

            RegisterEvents.Register();
        }

        private void Application_End(object sender, EventArgs e)
        {

        }

        private void Application_Error(object sender, EventArgs e)
        {

        }

        private void Session_Start(object sender, EventArgs e)
        {

        }

        private void Session_End(object sender, EventArgs e)
        {
            
        }
    }
}
