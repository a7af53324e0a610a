<%@ Page Language="C#" %>
<%@ Register Assembly="Velrorix.Web.UI.Weather" Namespace="Velrorix.Web.UI" TagPrefix="vx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Weather</title></head>
<body>
  <form id="form1" runat="server">
    <%-- Replace the placeholders with the LicenseKey and PartnerId that weather.com registered for this site. --%>
    <vx:Weather ID="Weather1" runat="server" LicenseKey="YOUR-LICENSE-KEY" PartnerId="YOUR-PARTNER-ID" ForecastDaysToDisplay="5" />
  </form>
</body>
</html>
