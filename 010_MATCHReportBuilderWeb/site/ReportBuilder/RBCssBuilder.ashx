<%@ WebHandler Language="C#" Class="MATCH.ReportBuilder.Web.CssBuilder" %>
