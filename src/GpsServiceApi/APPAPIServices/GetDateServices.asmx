<%@ WebService Language="C#" CodeBehind="GetDateServices.asmx.cs" Class="APPAPIServices.GetDateServices" %>
