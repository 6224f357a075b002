<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CmdH5.aspx.cs" Inherits="Raldatro.APPAPIServices.CmdCfg.Cmds.CmdH5" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><meta name="viewport" content="width=device-width" /><title>指令</title></head>
<body data-mds="<%: LogingSession.mds %>" data-macid="<%: macid %>">
    <p id="loginName"><%: loginName %></p>
    <p id="user"><%: username %> <%: userType %> <%: macid %></p>
    <ul id="menu"></ul>
    <script src="cmd.js"></script>
    <script><%= cmdStr %><%= cmdSetStr %>showMenu();<%= cmd_Id_Script %></script>
</body>
</html>
