<%@ Page Language="C#" AutoEventWireup="false" Inherits="Default.TWebForm1" %>
