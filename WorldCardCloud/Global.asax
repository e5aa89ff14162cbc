<%@ Application Codebehind="Global.asax.cs" Inherits="WorldCardCloud.MvcApplication" Language="C#" %>
