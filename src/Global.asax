<%@ Application Inherits="Raldatro.APPAPIServices.Global" %>
