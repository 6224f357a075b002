<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CheTTgetPosition.aspx.cs" Inherits="Raldatro.APPAPIServices.PriraLor.CheTTgetPosition" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><meta name="viewport" content="width=device-width" /><title>位置分享</title></head>
<body>
    <p id="custname"><%: custname %></p>
    <p id="macid"><%: Macid %></p>
    <script>
        var mds = '<%= HttpUtility.JavaScriptStringEncode(mds) %>', objectid = '<%= HttpUtility.JavaScriptStringEncode(objectid) %>',
            custid = '<%= HttpUtility.JavaScriptStringEncode(custid) %>', school_id = '<%= HttpUtility.JavaScriptStringEncode(school_id) %>',
            language = '<%= HttpUtility.JavaScriptStringEncode(language) %>';
    </script>
</body>
</html>
