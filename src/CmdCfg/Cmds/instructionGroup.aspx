<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="instructionGroup.aspx.cs" Inherits="Raldatro.APPAPIServices.CmdCfg.Cmds.InstructionGroup" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>指令组</title></head>
<body data-mds="<%: LogingSession.mds %>" data-macid="<%: Request["macid"] %>">
    <p id="loginName"><%: loginName %></p>
    <% if (ManagementLayer == "True") { %>
    <ul id="management">
        <li><a href="javascript:showForm(data['59'])">服务状态</a></li>
        <li><a href="javascript:showForm(data['68'])">干扰器密码</a></li>
    </ul>
    <% } %>
    <% if (UserLayer == "True") { %>
    <ul id="userGroup">
        <li><a href="javascript:showForm(data['39'])">透传</a></li>
    </ul>
    <% } %>
    <script src="cmd.js"></script>
    <script><%= cmd_Id_Script %></script>
</body>
</html>
