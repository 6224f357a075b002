<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="APPCommandService.cs" Inherits="Raldatro.APPAPIServices.utils.APPCommandService" %>
