<%@ WebService Language="C#" Class="PCServer.ProjectCenterWebService" %>
