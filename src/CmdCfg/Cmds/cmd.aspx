<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="cmd.aspx.cs" Inherits="Raldatro.APPAPIServices.CmdCfg.Cmds.cmd" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>指令</title></head>
<body data-mds="<%: LogingSession.mds %>" data-userid="<%: userid %>">
    <p id="loginName"><%: loginName %></p>
    <p id="user"><%: username %> <%: userType %></p>
    <ul id="menu"></ul>
    <script src="cmd.js"></script>
    <script><%= cmdStr %><%= cmdSetStr %>showMenu();<%= cmd_Id_Script %></script>
</body>
</html>
