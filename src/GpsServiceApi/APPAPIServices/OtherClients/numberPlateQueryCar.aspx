<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="numberPlateQueryCar.aspx.cs" Inherits="Raldatro.Application.Web.dealer.OtherClients.numberPlateQueryCar" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>车牌查车</title></head>
<body>
    <p id="vehicle"><%: vehicle %></p>
    <script>var mds = '<%= HttpUtility.JavaScriptStringEncode(mds) %>';</script>
</body>
</html>
