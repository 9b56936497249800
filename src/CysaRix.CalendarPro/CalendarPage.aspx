<%@ Page Language="C#" Inherits="CysaRix.CalendarPro.CalendarProSwitchPage, CysaRix.CalendarPro" %>
