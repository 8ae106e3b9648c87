<%@ Application Codebehind="Global.asax.cs" Inherits="BrateVex.WebApiApplication" Language="C#" %>
