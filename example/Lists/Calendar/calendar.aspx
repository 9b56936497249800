<%@ Page Language="C#" Inherits="CysaRix.CalendarPro.Example.CalendarViewPage" %>
<%@ Register TagPrefix="WebParts" Namespace="System.Web.UI.WebControls.WebParts" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SPControls" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Calendar</title>
    <style type="text/css">
        .ms-cal-grid { border-collapse: collapse; width: 100%; table-layout: fixed; }
        .ms-cal-gempty { border: 1px solid #ccc; height: 1.6em; vertical-align: top; }
        .ms-cal-gempty a { display: block; background: #dde8f5; }
    </style>
</head>
<body>
    <form method="post">
        <SPControls:FormDigest runat="server" />
        <button formaction="/_layouts/CalendarPage.aspx?action=enable&amp;ListId=<%= ListId %>">Enable CalendarPro</button>
        <button formaction="/_layouts/CalendarPage.aspx?action=disable&amp;ListId=<%= ListId %>">Disable CalendarPro</button>
    </form>
    <form id="Form" runat="server">
        <WebParts:WebPartManager ID="Manager" runat="server" />
        <asp:ScriptManager ID="ScriptManager" runat="server" />
        <p>
            <a href="?CalendarPeriod=month&amp;CalendarDate=<%= CalendarDate %>">Month</a> |
            <a href="?CalendarPeriod=week&amp;CalendarDate=<%= CalendarDate %>">Week</a> |
            <a href="?CalendarPeriod=day&amp;CalendarDate=<%= CalendarDate %>">Day</a> |
            <a href="?DisplayMode=Design">Edit mode</a>
        </p>
        <asp:PlaceHolder ID="CalendarZone" runat="server">
            <SharePoint:ListViewWebPart ID="CalendarWebPart" runat="server" ViewType="Recurrence" />
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="Main" runat="server" />
    </form>
</body>
</html>
