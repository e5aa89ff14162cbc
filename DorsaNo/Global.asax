<%@ Application Codebehind="Global.asax.cs" Inherits="DorsaNo.WebApiApplication" Language="C#" %>
