<%@ Page Language="C#" AutoEventWireup="false" Inherits="Login.TWebForm1" %>
<html>
<body>
  <form runat="server">
    <h2><asp:Label id="Label1" runat="server">Вход</asp:Label></h2>
    <p><asp:Label id="Label2" runat="server">Введите имя и пароль.</asp:Label></p>
    <p><asp:Label id="Label3" runat="server">Имя:</asp:Label> <asp:TextBox id="tbUsername" runat="server" /></p>
    <p><asp:Label id="Label4" runat="server">Пароль:</asp:Label> <asp:TextBox id="tbPassword" TextMode="Password" runat="server" /></p>
    <asp:Button id="Button1" Text="Войти" runat="server" />
  </form>
</body>
</html>
