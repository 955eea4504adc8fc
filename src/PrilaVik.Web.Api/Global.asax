<%@ Application Codebehind="Global.asax.cs" Inherits="PrilaVik.Web.Api.WebApiApplication" Language="C#" %>
