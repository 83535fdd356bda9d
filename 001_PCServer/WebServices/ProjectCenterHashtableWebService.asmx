<%@ WebService Language="C#" Class="PCServer.ProjectCenterHashtableWebService" %>
