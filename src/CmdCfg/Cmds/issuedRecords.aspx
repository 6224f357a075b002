<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="issuedRecords.aspx.cs" Inherits="Raldatro.APPAPIServices.CmdCfg.Cmds.issuedRecords" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>下发记录</title></head>
<body>
    <p id="macid"><%: macid %></p>
    <p id="os"><%: UserAgent %></p>
</body>
</html>
