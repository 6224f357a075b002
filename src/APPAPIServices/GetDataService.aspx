<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GetDataService.aspx.cs" Inherits="Raldatro.APPAPIServices.GetDataService" %>
