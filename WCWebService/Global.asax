<%@ Application Codebehind="Global.asax.cs" Inherits="WCWebService.WebApiApplication" Language="C#" %>
