<%@ Application Inherits="RalbeTec.ILLiad.WebCirculation.Global" Language="C#" %>
