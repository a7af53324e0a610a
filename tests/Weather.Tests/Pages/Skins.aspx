<%@ Page Language="C#" %>
<%@ Register Assembly="Velrorix.Web.UI.Weather" Namespace="Velrorix.Web.UI" TagPrefix="vx" %>
<html><head runat="server"></head><body><form runat="server">
<vx:Weather ID="Blue" runat="server" LicenseKey="key" PartnerId="partner" EmbeddedSkin="Blue" />
<vx:Weather ID="Green" runat="server" LicenseKey="key" PartnerId="partner" EmbeddedSkin="Green" />
<vx:Weather ID="Red" runat="server" LicenseKey="key" PartnerId="partner" EmbeddedSkin="Red" />
<vx:Weather ID="Slate" runat="server" LicenseKey="key" PartnerId="partner" EmbeddedSkin="Slate" />
<vx:Weather ID="Yellow" runat="server" LicenseKey="key" PartnerId="partner" EmbeddedSkin="Yellow" />
<vx:Weather ID="BlueAgain" runat="server" LicenseKey="key" PartnerId="partner" EmbeddedSkin="Blue" />
</form></body></html>
