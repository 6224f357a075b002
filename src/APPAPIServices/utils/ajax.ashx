<%@ WebHandler Language="C#" CodeBehind="ajax.ashx.cs" Class="Raldatro.APPAPIServices.utils.ajax" %>
