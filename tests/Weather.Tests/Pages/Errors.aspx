<%@ Page Language="C#" %>
<%@ Register Assembly="Velrorix.Web.UI.Weather" Namespace="Velrorix.Web.UI" TagPrefix="vx" %>
<html><body><form runat="server">
<vx:Weather ID="NoCredentials" runat="server" LocationId="10001" />
<vx:Weather ID="Unknown" runat="server" LicenseKey="key" PartnerId="partner" LocationId="00000" />
<%-- The stand-in serves no such path, so the feed answers 404. --%>
<vx:Weather ID="Failing" runat="server" LicenseKey="key" PartnerId="partner" LocationId="72745/failing" />
</form></body></html>
