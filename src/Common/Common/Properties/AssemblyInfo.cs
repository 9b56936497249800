using System.Web.UI;

[assembly: WebResource("CysaRix.CalendarPro.Common.Scripts.jquery.js", "text/javascript")]
[assembly: WebResource("CysaRix.CalendarPro.Common.Scripts.abmovemgr.js", "text/javascript")]
