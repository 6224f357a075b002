<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="sendProductCmdList.aspx.cs" Inherits="Raldatro.APPAPIServices.CmdCfg.Cmds.sendProductCmdList" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>指令列表</title></head>
<body>
    <p id="macid"><%: macid %></p>
</body>
</html>
