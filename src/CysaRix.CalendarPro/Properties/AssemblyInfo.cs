using System.Web.UI;

[assembly: WebResource("CysaRix.CalendarPro.Scripts.abcalendarprowebpart.js", "text/javascript")]
