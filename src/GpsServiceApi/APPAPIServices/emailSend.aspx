<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="emailSend.aspx.cs" Inherits="APPAPIServices.emailSend" %>
