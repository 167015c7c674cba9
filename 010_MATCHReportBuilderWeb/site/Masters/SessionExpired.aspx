<%@ Page Language="C#" %>
<html><head><title>Session expired</title></head>
<body><p>Your session has expired. <a href="<%= ResolveUrl("~/Default.aspx") %>">Log in again</a>.</p></body></html>
