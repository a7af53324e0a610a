<%@ Page Language="C#" %>
<%@ Register Assembly="Velrorix.Web.UI.Weather" Namespace="Velrorix.Web.UI" TagPrefix="vx" %>
<html><body><form runat="server">
<vx:Weather ID="Weather1" runat="server" LicenseKey="key" PartnerId="partner" EnableEmbeddedSkins="false" CustomSkin="Plain"
  ShowWindChill="false" ShowWindSpeedAndDirection="false" ShowDewpoint="false" ShowHumidity="false" ShowUvIndex="false"
  ShowVisibility="false" ShowBarometer="false" ShowChanceForPrecipitation="false" ShowForecast="false" ShowLinks="false" ShowTwcLogo="false" />
<vx:Weather ID="Weather2" runat="server" LicenseKey="key" PartnerId="partner" EnableEmbeddedSkins="false" CustomSkin="Plain" ShowDayInForecast="false" />
</form></body></html>
