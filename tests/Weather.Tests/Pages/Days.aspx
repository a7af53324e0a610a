<%@ Page Language="C#" %>
<%@ Register Assembly="Velrorix.Web.UI.Weather" Namespace="Velrorix.Web.UI" TagPrefix="vx" %>
<html><body><form runat="server">
<vx:Weather ID="Weather1" runat="server" LicenseKey="key" PartnerId="partner" LocationId="99501" ForecastDaysToDisplay="7"
  EnableCaching="false" TodayIconSize="Large" ForecastIconSize="Medium" />
</form></body></html>
