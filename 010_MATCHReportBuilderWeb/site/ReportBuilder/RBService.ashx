<%@ WebHandler Language="C#" Class="MATCH.ReportBuilder.Web.RBService" %>
